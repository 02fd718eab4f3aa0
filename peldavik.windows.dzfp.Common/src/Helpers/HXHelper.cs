/*
 * Reads a tax code and machine number, from a shared Hxzt.HX instance or from native
 * ReadAreaCode.dll exports, and uses them to locate an installed invoicing program. RegKeyName
 * joins the two values into an App Paths subkey name. GetCurrentTaxCardDirFromReg reads that key's
 * Path value. IsSKFPDBHXSoftware checks a folder for the expected file layout. Every public member
 * reads the static hx, which is created once when the class is first used.
 */
using Hxzt;
using Microsoft.Win32;
using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class HXHelper
    {
        #region API
        [DllImport(@"JSDiskDll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        static extern int OpenJsp();

        [DllImport(@"JSDiskDll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CallCmdQiYe(byte byte_0, byte byte_1, byte byte_2, byte byte_3, byte byte_4, ushort ushort_0, byte[] byte_5);


        [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetRealTaxCode")]
        internal static extern Int32 GetRealTaxCode(byte[] taxcode, byte[] path);


        [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetKpNo")]
        internal static extern Int32 GetKpNo(byte[] machineno, byte[] path);
        #endregion

        #region private
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Single shared instance, created with a null argument on first use of the class; all
        /// three properties below read from it on every access.
        /// </summary>
        static Hxzt.HX hx = Hxzt.HX.CreateInstance(null);

        /// <summary>
        /// HXSKPBH and HXKpNo both return hx.MachineNumber, so they always give the same value.
        /// </summary>
        public static string HXSKPBH => hx.MachineNumber;

        public static string HXNsrsbh => hx.TaxCode;

        public static string HXKpNo => hx.MachineNumber;


        static string GetHXCardNsrshb()
        {
            // The native call fills this 25-byte buffer; unused bytes stay zero and are trimmed
            // after GB18030 decoding.
            byte[] taxernumber = new byte[25];
            int result = GetRealTaxCode(taxernumber, Encoding.GetEncoding("GB18030").GetBytes("JSDiskDLL.dll"));
            var taxnumber = Encoding.GetEncoding("GB18030").GetString(taxernumber).Trim('\0');
            // The buffer is decoded before the result is checked, but only a zero result returns
            // it; any other code is logged and becomes null.
            if (result == 0)
                return taxnumber;
            else
            {
                logger.Info(string.Format("获取税号出错：返回值{0}", result));
                return null;
            }
        }
        static string GetHXKpNo()
        {
            // Same pattern as GetHXCardNsrshb, with a 5-byte buffer for the machine number.
            byte[] kpNoBytes = new byte[5];
            int result = GetKpNo(kpNoBytes, Encoding.GetEncoding("GB18030").GetBytes("JSDiskDLL.dll"));
            var kpNo = Encoding.GetEncoding("GB18030").GetString(kpNoBytes).Trim('\0');
            if (result == 0)
                return kpNo;
            else
            {
                logger.Info(string.Format("获取税号出错：返回值{0}", result));
                return null;
            }
        }
        #endregion


        #region
        public static string RegKeyName()
        {
            string regkeyname = "";
            try
            {
                var nsrsbh = HXNsrsbh;
                var kpNo = HXKpNo;

                // Both values must be non-empty or null is returned; the name then reads the
                // properties again, e.g. code 91X and machine 0 give a final subkey named 91X.0.
                if (!string.IsNullOrEmpty(nsrsbh) && !string.IsNullOrEmpty(HXKpNo))
                {
                    regkeyname = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\fwkp.exe\\" + HXNsrsbh + "." + HXKpNo;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {

                // An exception leaves regkeyname as the empty string rather than null;
                // GetCurrentTaxCardDirFromReg treats both the same through IsNullOrEmpty.
                logger.Info("RegKeyName exception: " + ex.Message + "," + ex.StackTrace);
            }

            return regkeyname;
        }


        /// <summary>
        /// 获取证书盘所在文件夹地址
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentTaxCardDirFromReg()
        {
            string regkeyname = RegKeyName();
            string taxCardDir = null;
            if (!string.IsNullOrEmpty(regkeyname))
            {
                // Opened read-only under HKEY_LOCAL_MACHINE; a missing key yields null, and the
                // method then returns null.
                using (RegistryKey fwkpinstallPathKey = Registry.LocalMachine.OpenSubKey(regkeyname, false))
                {
                    if (fwkpinstallPathKey != null)
                    {
                        taxCardDir = fwkpinstallPathKey.GetValue("Path").ToString();
                        // When Path names an existing directory its parent is returned, e.g.
                        // C:\Soft\Tax becomes C:\Soft; a path that does not exist is returned
                        // unchanged.
                        if (Directory.Exists(taxCardDir))
                            taxCardDir = Directory.GetParent(taxCardDir).ToString();
                    }
                }
            }
            return taxCardDir;
        }


        /// <summary>
        /// 判断是不是航信水控金财的证书所在文件夹地址
        /// </summary>
        /// <param name="softfolder">航信证书所在文件夹</param>
        /// <returns></returns>
        public static bool IsSKFPDBHXSoftware(string softfolder)
        {
            // Expected layout: softfolder\<tax code>.<machine number>\Bin.
            string path = Path.Combine(softfolder, $"{HXNsrsbh}.{HXKpNo}", "Bin");

            //开票软件路径
            var kpsoftwarepath = Path.Combine(path, "Aisino.Framework.Startup.exe");
            // When the startup program exists, the result depends only on the database file
            // existing with non-zero length; the skfp.exe fallback is checked only when the
            // startup program is absent.
            if (File.Exists(kpsoftwarepath))
            {
                //金财水控的核心
                var skcore = Path.Combine(path, "skfpdb.db");

                if (File.Exists(skcore))
                {
                    FileInfo info = new FileInfo(skcore);

                    if (info.Length > 0)
                    {
                        logger.Info($"skfbdb大小：{info.Length}");
                        return true;
                    }
                }
            }
            else if (File.Exists(Path.Combine(softfolder, "Bin", "skfp.exe")))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
