/*
 * Stores and loads JSON settings under a fixed config folder in the user's Personal folder, either
 * directly or in a per-device subfolder named by a tax device id. SaveConfig creates the target
 * folder and then serializes with Newtonsoft.Json through Writing. ReadConfig builds the same path
 * and deserializes through Getting, which yields default(T) when the file is absent. InitConfig
 * runs only when that folder does not yet exist and seeds it with the newest copy of each known
 * settings file found anywhere under a LocalApplicationData source tree. The remaining helpers
 * test for a running process, the tax-info settings file, or certain executables in a folder.
 */
using Newtonsoft.Json;
using NLog;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public class ConfigFileHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static bool IsExistLocalHost()
        {
            // ProcessName has no .exe extension, so this is an exact, case-sensitive match on the
            // bare name; any one running instance makes it true.
            return Process.GetProcesses().Any(x => x.ProcessName == "CHINATAX");
        }

        /// <summary>
        /// 保存本地存储文件userinfo.json
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        public static void SaveConfig<T>(string fileName, T data)
        {
            // The folder is created first because Writing opens the file directly and would fail
            // on a missing directory.
            var filefolder = ConfigFolder();
            if (!Directory.Exists(filefolder))
            {
                Directory.CreateDirectory(filefolder);
            }
            Writing(Path.Combine(filefolder, fileName), data);
        }

        public static void SaveConfig<T>(string taxdeviceid, string fileName, T data)
        {
            // Same as the overload above, but one level deeper at
            // ConfigFolder\<taxdeviceid>\<fileName>, which is the path ReadConfig(deviceid,
            // fileName) reads.
            var filefolder = Path.Combine(ConfigFolder(), taxdeviceid);
            if (!Directory.Exists(filefolder))
            {
                Directory.CreateDirectory(filefolder);
            }
            Writing(Path.Combine(filefolder, fileName), data);
        }

        private static void Writing<T>(string filename, T data)
        {
            var serializer = new JsonSerializer();
            // StreamWriter creates the file or truncates an existing one, so each save fully
            // replaces the previous content.
            using (var streamWriter = new StreamWriter(filename))
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
                {
                    serializer.Serialize(jsonWriter, data);
                }
            }
        }

        /// <summary>
        /// 发票配置文件的存储位置
        /// </summary>
        /// <returns></returns>
        /// <param name="fileName"></param>
        public static string FileName(string configFolder, string fileName)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\YYEinvoiceClientV2\config\" + fileName;
        }

        /// <summary>
        /// 发票配置文件默认的文件夹
        /// </summary>
        /// <returns>The folder.</returns>
        public static string ConfigFolder()
        {
            // Ends with a backslash, so callers can append a file name by plain concatenation, as
            // InitConfig does.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\YYEinvoiceClientV2\config\";
        }

        /// <summary>
        /// 判断js配置文件是否存在
        /// </summary>
        /// <returns><c>true</c>, if conf file exist was ised, <c>false</c> otherwise.</returns>
        /// <param name="fileName">File name.</param>
        public static bool IsConFileExist(string fileName)
        {
            return File.Exists(FileName(ConfigFolder(), fileName));
        }

        /// <summary>
        /// 获取带文件名带路径的fileName
        /// </summary>
        /// <param name="fileName">File name.</param>
        public static string GetFullConfigFilePath(string fileName)
        {
            return FileName(ConfigFolder(), fileName);
        }
        /// <summary>
        /// 读本地配置文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T ReadConfig<T>(string fileName)
        {
            // Reads from the top-level config folder, not a device subfolder; a missing file
            // yields default(T), which is null for reference types.
            return Getting<T>(ConfigFileHelper.FileName(ConfigFileHelper.ConfigFolder(), fileName));
        }

        public static void ReNameConfig(string fileName)
        {
            try
            {
                FileInfo file = new FileInfo(ConfigFileHelper.FileName(ConfigFileHelper.ConfigFolder(), fileName));
                // The suffix is appended without a dot, so "userinfo.json" becomes
                // "userinfo.jsonbak". A missing source or an existing target throws, and that
                // error is logged and swallowed.
                file.MoveTo(file.FullName + "bak");
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        public static bool ExistConfig()
        {
            // The path depends on the current device's TaxCardSettingId, so it is the same folder
            // that SaveConfig and ReadConfig use when given that id.
            var taxdevice = AbstractTaxDevice.GetTaxDevice();
            if (!File.Exists(Path.Combine(ConfigFileHelper.ConfigFolder(), taxdevice.TaxCardSettingId, AppConfigHelper.TaxinfoSettingFilename)))
            {
                return false;
            }
            return true;
        }
        public static T ReadConfig<T>(string deviceid, string fileName)
        {
            return Getting<T>(Path.Combine(ConfigFileHelper.ConfigFolder(), deviceid, fileName));
        }

        private static T Getting<T>(string fullFileName)
        {
            // An absent file is not an error here; callers must handle the default value.
            if (File.Exists(fullFileName))
            {
                var serializer = new JsonSerializer();
                // Disposing the JsonTextReader also closes the StreamReader it wraps, which
                // releases the file handle.
                using (JsonTextReader jsonReader =
                    new JsonTextReader(new StreamReader(fullFileName)))
                {
                    return serializer.Deserialize<T>(jsonReader);
                }
            }
            return default(T);
        }
        public static void InitConfig()
        {
            var destDir = ConfigFolder();
            // Migration runs only on first use: if the destination folder already exists the
            // method returns at once, so the copies below never overwrite existing settings.
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            else
            {
                return;
            }
            // Falls back to the Apps\2.0 tree under LocalApplicationData when the older config
            // folder is absent. If neither exists, nothing is migrated and the new folder stays
            // empty.
            string srcDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\YYEinvoiceClientV2\config\";
            if (!Directory.Exists(srcDir))
            {
                srcDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Apps\\2.0\\";
                if (!Directory.Exists(srcDir))
                {
                    return;
                }
            }


            var invoiceSettingList = new List<FileInfo>();
            var networksettingList = new List<FileInfo>();
            var userinfoList = new List<FileInfo>();
            var clientdbList = new List<FileInfo>();
            var enableSettingList = new List<FileInfo>();
            var remainLimitWarnList = new List<FileInfo>();
            // Collects every file with one of the six names, at any depth under the source folder.
            GetAll(new DirectoryInfo(srcDir), invoiceSettingList, networksettingList, userinfoList, clientdbList, enableSettingList, remainLimitWarnList);
            // Picks the most recently created copy of each name. On an empty list the predicate
            // never runs, so the result is null and that file is skipped below.
            var invoiceSettingFile = invoiceSettingList.FirstOrDefault(p => p.CreationTime == invoiceSettingList.Max(q => q.CreationTime));
            var networksettingFile = networksettingList.FirstOrDefault(p => p.CreationTime == networksettingList.Max(q => q.CreationTime));
            var userinfoFile = userinfoList.FirstOrDefault(p => p.CreationTime == userinfoList.Max(q => q.CreationTime));
            var clientdbFile = clientdbList.FirstOrDefault(p => p.CreationTime == clientdbList.Max(q => q.CreationTime));
            var enableSettingFile = enableSettingList.FirstOrDefault(p => p.CreationTime == enableSettingList.Max(q => q.CreationTime));
            var remainLimitWarnFile = remainLimitWarnList.FirstOrDefault(p => p.CreationTime == remainLimitWarnList.Max(q => q.CreationTime));
            if (invoiceSettingFile != null)
            {
                // File.Copy does not overwrite, which holds here because the destination folder
                // was just created and is empty.
                File.Copy(invoiceSettingFile.FullName, destDir + "invoiceSetting.json");
            }
            if (networksettingFile != null)
            {
                File.Copy(networksettingFile.FullName, destDir + "networksetting.json");
            }
            if (userinfoFile != null)
            {
                File.Copy(userinfoFile.FullName, destDir + "userinfo.json");
            }
            if (clientdbFile != null)
            {
                File.Copy(clientdbFile.FullName, destDir + "clientdb.dll");
            }
            if (enableSettingFile != null)
            {
                File.Copy(enableSettingFile.FullName, destDir + "enableSetting.json");
            }
            if (remainLimitWarnFile != null)
            {
                File.Copy(remainLimitWarnFile.FullName, destDir + "remainLimitWarn.json");
            }

        }

        static void GetAll(DirectoryInfo dir, List<FileInfo> invoiceSettingList, List<FileInfo> networksettingList, List<FileInfo> userinfoList, List<FileInfo> clientdbList, List<FileInfo> enableSettingList, List<FileInfo> remainLimitWarnList)
        {
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                // Names are matched exactly and case-sensitively; any other file is ignored.
                switch (file.Name)
                {
                    case "invoiceSetting.json":
                        invoiceSettingList.Add(file);
                        break;
                    case "networksetting.json":
                        networksettingList.Add(file);
                        break;
                    case "userinfo.json":
                        userinfoList.Add(file);
                        break;
                    case "clientdb.dll":
                        clientdbList.Add(file);
                        break;
                    case "enableSetting.json":
                        enableSettingList.Add(file);
                        break;
                    case "remainLimitWarn.json":
                        remainLimitWarnList.Add(file);
                        break;
                }
            }
            // Recurses depth-first into every subfolder; an unreadable folder throws out through
            // InitConfig.
            var dirs = dir.GetDirectories();
            foreach (var childdir in dirs)
            {
                GetAll(childdir, invoiceSettingList, networksettingList, userinfoList, clientdbList, enableSettingList, remainLimitWarnList);
            }
        }

        /// <summary>
        /// 判断目录下是否存在新版百旺开票程序
        /// </summary>
        /// <param name="bwDir"></param>
        /// <returns></returns>
        public static bool IsNewBW2(string bwDir)
        {
            var newskkpPath = Path.Combine(bwDir, "newskkp.exe");
            var dbillSoft = Path.Combine(bwDir, "DbillSoft.exe");
            var ubillSoft = Path.Combine(bwDir, "UbillSoft.exe");
            // True when any one of the three executables exists directly in bwDir; subfolders are
            // not searched.
            if (File.Exists(newskkpPath) || File.Exists(dbillSoft) || File.Exists(ubillSoft))
                return true;
            return false;
        }
    }

}
