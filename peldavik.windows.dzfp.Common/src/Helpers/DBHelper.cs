/*
 * Locates the invoicing software's database file for the current tax device. FindDBFile checks
 * that the folder is a recognized software folder and gives it a trailing backslash. It then
 * chooses a path layout by the device type and software version reported by AbstractTaxDevice and
 * HxConfigHelper, handing some device types to AppConfigHelper. FindBwDbFileBySkpbh finds a .dat
 * file from a taxpayer number and a device number by probing file names in a fixed order. FindFile
 * returns the first directory entry whose name matches a regex.
 */
using System;
using System.Text.RegularExpressions;
using NLog;
using peldavik.windows.dzfp.Contract.Enums;
using peldavik.windows.dzfp.Helpers;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class DBHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region 查找DB文件

        /// <summary>
        /// 查找那个数据库文件
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="strRegex"></param>
        /// <returns></returns>
        private static string FindFile(string strPath, string strRegex)
        {
            // Returns null for a blank or missing path. Only the top-level entries are scanned,
            // folders included, and only the name, not the full path, is returned.
            if (string.IsNullOrWhiteSpace(strPath) || !System.IO.Directory.Exists(strPath))
            {
                return null;
            }
            var directory = new System.IO.DirectoryInfo(strPath);
            var reg = new Regex(strRegex);
            System.IO.FileSystemInfo[] fsinfos;
            try
            {
                fsinfos = directory.GetFileSystemInfos();
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                logger.Error("DBHelper findFile failedMessage: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
                return null;
            }

            foreach (var fsinfo in fsinfos)
            {
                // The first match in listing order wins; IsMatch succeeds on a match anywhere in
                // the name unless the pattern is anchored.
                if (reg.IsMatch(fsinfo.Name))
                {
                    return fsinfo.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// 百望发票根据skpbh情况获取最合适的文件名，和Isspecia 是否需要处理
        /// </summary>
        /// <param name="softwareFolder"></param>
        /// <param name="nsrsbh"></param>
        /// <param name="skpbh"></param>
        /// <returns></returns>
        public static string FindBwDbFileBySkpbh(string softwareFolder, string nsrsbh, string skpbh)
        {
            string fileName = "";
            //服务器版的文件名规则：
            if (System.IO.File.Exists(System.IO.Path.Combine(softwareFolder, "UKeyKp.exe"))
                || System.IO.File.Exists(System.IO.Path.Combine(softwareFolder, "UbillSoft.exe")))
            {
                //v3 同步 生成UKEY文件名+dat
                fileName = System.IO.Path.Combine(softwareFolder, nsrsbh, skpbh + "_UKEY.dat");
                // Server-style folders, marked by either executable, are probed first for
                // softwareFolder\<nsrsbh>\<skpbh>_UKEY.dat and then _V3.dat. For example, nsrsbh
                // "N" and skpbh "K" first try N\K_UKEY.dat.
                if (System.IO.File.Exists(fileName))
                {
                    return fileName;

                }
                //v3 //金蝶同步 生成_V3+dat
                fileName = System.IO.Path.Combine(softwareFolder, nsrsbh, skpbh + "_V3.dat");
                if (System.IO.File.Exists(fileName))
                {
                    return fileName;
                }
                else
                {
                    // Neither server file exists, so the client rules below still get a chance.
                    fileName = "";
                }
            }
            //客户端版的文件名规则：
            //V5
            if (System.IO.File.Exists(System.IO.Path.Combine(softwareFolder, "newskkp.exe"))
                || System.IO.File.Exists(System.IO.Path.Combine(softwareFolder, "DbillSoft.exe")))
            {
                // Client folders try <skpbh>_V5.dat and fall back to _V2.dat; all other folders
                // use plain <skpbh>.dat.
                fileName = System.IO.Path.Combine(softwareFolder, nsrsbh, skpbh + "_V5.dat");
                if (!System.IO.File.Exists(fileName))
                {
                    //V2
                    fileName = System.IO.Path.Combine(softwareFolder, nsrsbh, skpbh + "_V2.dat");
                }
            }
            else
            {
                fileName = System.IO.Path.Combine(softwareFolder, nsrsbh, skpbh + ".dat");
            }
            // Only an existing file is returned; the empty string, never null, signals no match.
            if (System.IO.File.Exists(fileName))
            {
                return fileName;
            }
            return "";
        }


        /// <summary>
        /// 按照设备类型的不同，取得数据库文件
        /// </summary>
        /// <returns>数据库文件的全路径</returns>
        /// <param name="path">Path.</param>
        public static string FindDBFile(string strPath)
        {
            // Returns empty for a folder type of NONE, before the path is indexed below.
            if (AppConfigHelper.GetInstance().SoftFolderType(strPath) == equipmentType.NONE)
            {
                logger.Info("目录不是航信盘和百旺盘或已损坏，未找到对应的主程序文件");
                return "";
            }

            if (strPath[strPath.Length - 1] != '\\')
            {
                strPath += @"\";
            }
            string filepath;
            var devicetype = AbstractTaxDevice.GetDeviceType();
            var taxdevice = AbstractTaxDevice.GetTaxDevice();
            var nsrsbh = taxdevice.Nsrsbh;
            var deviceid = taxdevice.TaxDeviceID;
            // The path is built but not checked for existence, so the caller gets it even when the
            // file is absent.
            if (devicetype == Contract.Enums.DeviceType.航信金税卡接口)
            {
                var hxdbname = HxConfigHelper.GetHXDBname();
                if (HxConfigHelper.GetHxSoftFolder().Version == HxVersion.V3)
                {
                    // With V3 software the layout is <strPath>\Bin\<nsrsbh>.<deviceid>\<db>, e.g.
                    // D:\soft\Bin\N.7\<db>. Otherwise the device folder comes first, with "bin"
                    // below it.
                    filepath = System.IO.Path.Combine(strPath, "Bin", nsrsbh + "." + deviceid, hxdbname);
                }
                else
                {
                    filepath = System.IO.Path.Combine(strPath, nsrsbh + "." + deviceid, "bin", hxdbname);

                }
                return filepath;
            }
            if (devicetype == Contract.Enums.DeviceType.航信服务器模式接口)
            {
                var hxdbname = HxConfigHelper.GetHXDBname();
                if (HxConfigHelper.GetHxSoftFolder().Version == HxVersion.V3)
                {
                    filepath = System.IO.Path.Combine(strPath, "Bin", nsrsbh + "." + deviceid, hxdbname);
                }
                else
                {
                    // Non-V3 server mode ignores the taxpayer and device and uses the single file
                    // name configured in AppConfigHelper.
                    filepath = System.IO.Path.Combine(strPath, "Bin", AppConfigHelper.GetInstance().HXDBFileName);
                }

                return filepath;
            }
            if (devicetype == Contract.Enums.DeviceType.百旺金税卡接口 || devicetype == Contract.Enums.DeviceType.航天UKEY接口 || devicetype == Contract.Enums.DeviceType.百旺服务器模式接口)
            {
                string dbFile;
                // For these three device types, AppConfigHelper detects the version and reports
                // the file through the out parameter, which is returned unchanged.
                AppConfigHelper.GetInstance().GetBWSoftVersionAndDBfilename(strPath, out dbFile);
                return dbFile;

            }
            // Any other device type is logged and yields an empty string, the same signal as an
            // unrecognized folder.
            logger.Info("未知的税控设备类型：" + devicetype);
            return string.Empty;
        }
        #endregion
    }

}
