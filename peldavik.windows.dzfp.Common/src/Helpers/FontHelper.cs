/*
 * Checks for and installs fonts, and swaps WPF's global composite font file. InstallFont first
 * asks IsFontInstalled, then copies a font from the application's Fonts folder into the Windows
 * fonts folder and registers it through the gdi32 and kernel32 calls declared here.
 * CompositeFontReplace backs up the .NET Framework WPF composite font files once and overwrites
 * them with a copy shipped beside the application. Both log exceptions and swallow them instead of
 * throwing.
 */
using System;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.IO;
using NLog;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public class FontHelper
    {
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Int32 WriteProfileString(string lpszSection, string lpszKeyName, string lpszString);

		[DllImport("gdi32")]
		public static extern int AddFontResource(string lpFileName);

        /// <summary>
        /// 查询系统中是否已安装字体
        /// </summary>
        /// <param name="name">字体名</param>
        /// <returns>
        /// 已安装返回真
        /// </returns>
        public static bool IsFontInstalled(string name = "OCR A Extended")
        {
            InstalledFontCollection fonts = new InstalledFontCollection();
            foreach (var font in fonts.Families)
            {
                // Family names are compared ignoring case; only exact whole-name matches count.
                if (name.Equals(font.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    logger.Info("本机已安装字体" + name);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 安装字体，可以在开票助手安装目录下新建Fonts文件夹，存入网传发票需要的字体
        /// 如，OCR  A Extended.ttf，就可以直接保证环境安装ok
        /// </summary>
        /// <param name="sFontFileName"></param>
        /// <param name="sFontName"></param>
        /// <returns>
        /// 成功
        /// </returns>
		public static bool InstallFont(string sFontFileName, string sFontName) {
            if (IsFontInstalled(sFontName))
            {
                return true;
            }
            var sFontPath = String.Format(@"{0}\fonts\{1}", System.Environment.GetEnvironmentVariable("WINDIR"), sFontFileName);
            var sFontOri = AppDomain.CurrentDomain.BaseDirectory + "Fonts\\" + sFontFileName;
            try
            {
                if (File.Exists(sFontOri))
                {
                    // Overwrites any existing file. Writing into the Windows folder needs suitable
                    // rights, and a denied copy lands in the catch and returns false.
                    File.Copy(sFontOri, sFontPath, true);
                    // AddFontResource makes the font usable in the current session, and the fonts
                    // profile entry keyed "<name>(TrueType)" records it by file name.
                    AddFontResource(sFontPath);
                    WriteProfileString("fonts", sFontName + "(TrueType)", sFontFileName);
                    logger.Info("拷贝字体到" + sFontPath);
                }
                else
                {
                    logger.Info("未找到" + sFontOri);
                    return false;
                }
			} catch (Exception ex) {
                logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
                return false;
			}
            return true;
		}

        /// <summary>
        /// 全局字体替换，可以解决WPF打印小票乱码的问题
        /// </summary>
        public static void CompositeFontReplace()
        {
            try
            {
                string windir = System.Environment.GetEnvironmentVariable("WINDIR");
                string formwork32 = windir + @"\Microsoft.NET\Framework\v4.0.30319\WPF\Fonts\GlobalUserInterface.CompositeFont";
                string formwork64 = windir + @"\Microsoft.NET\Framework64\v4.0.30319\WPF\Fonts\GlobalUserInterface.CompositeFont";
                string localFont = AppDomain.CurrentDomain.BaseDirectory + "GlobalUserInterface.CompositeFont";
                // Each framework file is moved to .bak only when the local replacement exists and
                // no backup is present, so the first original is kept across repeated calls.
                if (File.Exists(localFont) && File.Exists(formwork32) && !File.Exists(formwork32 + ".bak"))
                {
                    File.Move(formwork32, formwork32 + ".bak");
                }
                if (File.Exists(localFont) && File.Exists(formwork64) && !File.Exists(formwork64 + ".bak"))
                {
                    File.Move(formwork64, formwork64 + ".bak");
                }
                // The copies run even without the local file, in which case File.Copy throws and
                // the catch logs it. A failure on the 32-bit copy skips the 64-bit one.
                File.Copy(localFont, formwork32, true);
                File.Copy(localFont, formwork64, true);
            }
            catch (Exception ex)
            {
                logger.Info("GlobalUserInterface.CompositeFont ex:" + ex.Message + "," + ex.StackTrace);
            }
        }
    }
}
