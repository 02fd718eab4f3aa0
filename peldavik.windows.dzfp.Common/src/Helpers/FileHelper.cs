/*
 * Reads file version numbers and unpacks zip archives with SharpZipLib, skipping entries that
 * would land outside the target folder. Bytes2File is the main path: it writes a received byte
 * array as a zip next to the application and unpacks it through UnZip into a sibling folder. It
 * then moves the named DLL into the application folder, renaming a locked old copy aside when it
 * cannot be deleted. UnZip reports the subfolder holding the extracted files so that Bytes2File
 * can locate the DLL. Failures surface as a dialog and a return code of 1.
 */
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.TaxDevice;
using System;
using System.Diagnostics;
using System.IO;

namespace peldavik.windows.dzfp.Common.Helpers
{
    /// <summary>   
    /// 提供文件还有压缩文件的管理.   
    /// </summary>   
    public class FileHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 获取文件或者对应的版本信息
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFileVersionInfo(string path)
        {
            FileInfo file = null;
            try
            {
                // The FileInfo constructor throws on malformed paths; that case is logged and
                // returns null, as does a missing file.
                file = new FileInfo(path);
            }
            catch (Exception ex)
            {
                logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
                return null;
            }
            if (file != null && file.Exists)
            {
                // FileVersion comes from the file's version resource and can itself be null when
                // the file has none.
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            logger.Error("GetFileVersionInfo 未找到文件!" + path);
            return null;
        }

        /// <summary>
        /// 解压缩文件
        /// </summary>
        /// <param name="zipFilePath">要解压的压缩文件.</param>
        /// <param name="unZipDir">解压缩的文件夹.</param>
        /// <returns>压缩包内文件所在的子目录.</returns>
        public static string UnZip(string zipFilePath, string unZipDir)
        {
            string dllPath = "";
            // A null zipFilePath passes this test but then fails File.Exists, which raises
            // FileNotFoundException.
            if (zipFilePath == string.Empty)
            {
                logger.Error("压缩文件不能为空！");
                throw new Exception("压缩文件不能为空！");
            }
            if (!File.Exists(zipFilePath))
            {
                logger.Error(zipFilePath + "压缩文件不存在！");
                throw new FileNotFoundException("压缩文件不存在！");
            }
            //解压文件夹为空时默认与压缩文件同一级目录下，跟压缩文件同名的文件夹   
            if (unZipDir == null || unZipDir == string.Empty)
            {
                // Swaps the file name for its extensionless form, e.g. C:\a\pkg.zip becomes
                // C:\a\pkg.
                unZipDir = zipFilePath.Replace(Path.GetFileName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
            }
            if (!unZipDir.EndsWith("/"))
            {
                unZipDir += "/";
            }
            if (!Directory.Exists(unZipDir))
            {
                Directory.CreateDirectory(unZipDir);
            }
            using (var zipStream = new ZipInputStream(File.OpenRead(zipFilePath)))
            {

                ZipEntry theEntry;
                while ((theEntry = zipStream.GetNextEntry()) != null)
                {

                    // Each entry is resolved against the target folder and skipped if it escapes
                    // it, e.g. "..\x.dll" is logged and not written.
                    if (!IsInsideFolder(unZipDir, unZipDir + theEntry.Name))
                    {
                        logger.Error("压缩包内文件路径超出解压目录，已跳过：" + theEntry.Name);
                        continue;
                    }
                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    string fileName = Path.GetFileName(theEntry.Name);
                    if (directoryName.Length > 0)
                    {
                        // Records the entry's folder with a trailing backslash. After the loop
                        // this holds the folder of the last entry that had one, and it stays empty
                        // for a flat archive.
                        dllPath = directoryName + "\\";
                        Directory.CreateDirectory(unZipDir + directoryName);
                    }
                    if (!directoryName.EndsWith("/"))
                    {
                        directoryName += "/";
                    }
                    // Entries without a file name are folder entries, and their folder was already
                    // created above.
                    if (fileName != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(unZipDir + theEntry.Name))
                        {

                            int size = 10000000;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                // ZipInputStream.Read returns 0 at the end of the current entry,
                                // not of the whole archive, so this loop copies exactly one entry.
                                size = zipStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return dllPath;
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // Both sides go through GetFullPath, so ".." segments and slashes are normalized
            // before comparing.
            var basePath = Path.GetFullPath(baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps a sibling such as C:\out2 from passing as inside
                // C:\out.
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }


        public static int Bytes2File(byte[] buff, string dllName)
        {
            try
            {
                //使用BW 此函数只调用一次且与税号无关 
                string zipName = TaxDevice.AbstractTaxDevice.GetTaxDevice().Nsrsbh;
                string zipFilePath = AppDomain.CurrentDomain.BaseDirectory + zipName + ".zip";

                File.WriteAllBytes(zipFilePath, buff);
                var dllPath = UnZip(zipFilePath, null);
                // UnZip with a null folder extracts into BaseDirectory\<Nsrsbh>\, so the DLL is
                // expected in that folder plus the returned subfolder, e.g.
                // <Nsrsbh>\lib\<dllName>.
                string sourceFilePath = AppDomain.CurrentDomain.BaseDirectory + zipName + "\\" + dllPath + dllName;
                if (File.Exists(sourceFilePath))
                {
                    string destFilePath = AppDomain.CurrentDomain.BaseDirectory + dllName;
                    // File.Move fails when the target exists, so the old DLL must be removed or
                    // renamed first.
                    if (File.Exists(destFilePath))
                    {
                        try
                        {
                            File.Delete(destFilePath);
                        }
                        catch(Exception ex)
                        {
                            logger.Error("Delete Dll Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
                            //命名dll为command.dll.bak，在解压目录存在dll.bak时，覆盖解压文件释放的dll时同样会失败，提示拒绝访问，此刻不再尝试解压覆盖dll，直接调用dll.bak      
                            if (File.Exists(destFilePath + ".bak"))//uac环境下在program文件中删除的dll无权限删除，直接改名替代，下次启动时删除废弃dll
                            {
                                File.Delete(destFilePath + ".bak");
                            }
                            // A DLL that cannot be deleted can still be renamed; any older .bak is
                            // removed first because Move will not overwrite it. If this rename
                            // also fails, the outer catch reports the failure.
                            File.Move(destFilePath, destFilePath + ".bak");
                        }
                    }
                    File.Move(sourceFilePath, destFilePath);
                    logger.Error("成功更新开票dll" + dllName);
                    return 0;
                }
                // The archive did not contain the DLL at the expected place. A return of 0 means
                // success and 1 means any failure.
                DialogHelper.ShowOK("解压开票dll未找到文件"+ sourceFilePath, "提示");
                logger.Error("解压文件夹未找到税号对应的" + sourceFilePath);
                return 1;

            }
            catch (Exception ex)
            {
                DialogHelper.ShowOK("保存开票dll失败，请退出助手后重试", "提示");
                logger.Error("Bytes2File:Message:" + ex.Message + " StackTrace:" + ex.StackTrace + " InnerException:" + ex.InnerException);
                return 1;
            }

        }

    }
}
