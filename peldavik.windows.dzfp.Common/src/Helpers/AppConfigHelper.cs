/*
 * Holds the application's configuration as one shared instance and reads and writes its JSON
 * config files through ConfigFileHelper. The instance is built when the class is first used: its
 * constructor loads the invoice setting from a folder named after the current tax device's
 * TaxCardSettingId, attaches the print setting from a print file chosen by device family, and
 * loads the remaining-limit warnings. MatchPreviewConfig splits a combined invoiceSetting.json
 * into the password, tax and print files and then reloads the instance, so those writes must come
 * before the reload. Other members choose the current billing station and tax machine from Setting
 * and Billingstations, build server URLs from the network settings, find printer offsets, and tell
 * which vendor software sits in a folder and which versioned data file it uses.
 */
using System;
using System.Collections.Generic;
using Hxzt;
using NLog;
using System.Management;
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using peldavik.windows.dzfp.Contract.Json.JsonConvert;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract.Consts;
using System.Windows;
using peldavik.windows.dzfp.DataRepository.Callback;
using System.Linq;
using peldavik.windows.dzfp.Model;
using peldavik.windows.dzfp.Utils;
using peldavik.windows.dzfp.DataRepository;
using peldavik.windows.dzfp.TaxDevice;
using Newtonsoft.Json.Linq;
using System.ServiceProcess;
using peldavik.windows.dzfp.Helpers;
using System.Drawing.Printing;
using peldavik.windows.dzfp.Contract.Enums;
using YYTC.Utils;
using System.Security.Cryptography;

namespace peldavik.windows.dzfp.Common.Helpers
{
    /// <summary>
    /// 开票设置
    /// </summary>
    public sealed class AppConfigHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region 
        /// <summary>
        /// 网络设置文件
        /// </summary>
        private static readonly string SettingFileName = "networksetting.json";
        /// <summary>
        /// 开票设置
        /// </summary>
        private static string InvoicesettingJson = "invoiceSetting.json";
        /// <summary>
        /// 打印设置
        /// </summary>
        private static readonly string PrintsettingJson = "PrintSetting.json";
        /// <summary>
        /// 打印设置
        /// </summary>
        private static readonly string _hxPrintsettingJson = "HXPrintSetting.json";
        /// <summary>
        /// 打印设置
        /// </summary>
        private static readonly string _bwPrintsettingJson = "BWPrintSetting.json";
        /// <summary>
        /// 打印设置屏蔽
        /// </summary>
        private static string DevicePrintsettingJson {
            // The BW tax card and the UKey (百旺金税卡接口, 航天UKEY接口) keep print offsets in
            // BWPrintSetting.json; every other device type uses HXPrintSetting.json, so each
            // family keeps its own file.
            get {
                Contract.Enums.DeviceType deviceType = AbstractTaxDevice.GetDeviceType();
                if (deviceType == Contract.Enums.DeviceType.百旺金税卡接口 || deviceType == Contract.Enums.DeviceType.航天UKEY接口)
                {
                    return _bwPrintsettingJson;
                } else
                {
                    return _hxPrintsettingJson;
                }
            }
        }
        /// <summary>
        /// 设备配置文件
        /// </summary>
        private static readonly string DeviceConfigFile = "deviceConfig.json";
        /// <summary>
        /// 启用配置信息
        /// </summary>
        private static readonly string enableSetting = "enableSetting.json";
        public static readonly string PrinterLTConfit = "printerLtConfig.json";
        public static string CardPasswordSetting { get { return "pwdSetting.json"; } }
        public static string TaxinfoSettingFilename { get { return "taxinfoSetting.json"; } }

        /// <summary>
        /// 第一次
        /// </summary>
        public static bool FirstInitlize = false;

        // 剩余额度预警数据
        private static readonly string RemainLimitWarnJson = "remainLimitWarn.json";
        #endregion
        /// <summary>
        /// 配置参数
        /// </summary>

        public string MqUri
        {
            get;
            set;
        }

        /// <summary>
        /// 交换空间
        /// </summary>
        public string Exchange
        {
            get;
            set;
        }

        /// <summary>
        /// 企业Id
        /// </summary>
        public string Corpid
        {
            get;
            set;
        }
        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol
        {
            get;
            set;
        }
        private string _socketadd;
        /// <summary>
        /// socket服务器地址
        /// </summary>
        public string SocketAddress
        {
            get
            {
                return this._socketadd;
            }
            set
            {
                this._socketadd = value;
            }
        }

        /// <summary>
        /// 税务机构
        /// </summary>
        public string ZCM
        {
            get;
            set;
        }
        /// <summary>
        /// token
        /// </summary>
        public string Token
        {
            get;
            set;
        }
        /// <summary>
        /// 登录AuthToken
        /// </summary>
        public string AuthToken
        {
            get;
            set;
        }
        /// <summary>
        /// 可用域名
        /// </summary>
        public Dictionary<string, string> DicDomains
        {
            get;
            set;
        }
        public string Domain
        {
            get;
            set;
        }
        public string Port
        {
            get;
            set;
        }
        /// <summary>
        /// 企业信息
        /// </summary>
        public CorpInfo Corpinfo
        {
            get;
            set;
        }
        /// <summary>
        /// 开票设置
        /// </summary>
        public InvoiceSetting Setting
        {
            get;
            set;
        }
        /// <summary>
        /// 开票机密码
        /// </summary>
        public TaxcardPWDSetting TaxcardPwd
        {
            get;
            set;
        }

        /// <summary>
        /// PrinterSetting
        /// </summary>
        public List<PrinterSetting> PrinterSettings
        {
            get; set;
        }
        /// <summary>
        /// 开票机信息
        /// </summary>
        public DeviceConfigMap DeviceInfoMap
        {
            get;
            set;
        }

        public List<Contract.Models.Taxmech> SelectedTaxmechList
        {
            get;
            set;
        } = new List<Contract.Models.Taxmech>();

        public List<Contract.Models.Billingstation> Billingstations
        {
            get;
            set;
        }
        public string Skpbh
        {
            get;
            set;
        }
        public string Ymbb
        {
            get;
            set;
        }

        public string DKTJDomain {
            get;
            set;
        }
        /// <summary>
        /// Worked out again on each read. Only a device name equal to "hx", compared after ToLower,
        /// asks HxConfigHelper for a name; any other device gets an empty string.
        /// </summary>
        public string HXDBFileName
        {
            get
            {
                if (YYDeviceInfo.GetDeviceName().ToLower() == "hx")
                {
                    return HxConfigHelper.GetHXDBname();
                }
                return string.Empty;
            }
        }
        public Dictionary<string, ConfigDto> NetAddr
        {
            get;
            set;
        }

        public Dictionary<string,string> ConfigFile
        {
            get;
            set;
        }
        public IList<InvoiceSetting> AllSettings
        {
            get;set;
        }

        public string OFDUrlAddress { get; set; }
        public string OFDUrlPort { get; set; }
        public List<RemainLimitWarnInfo> RemainLimitWarn
        {
            get;
            set;
        }
        public string UseSocketIo { get; set; }
        public string RealDomainUrl { get; set; }
        public string VerfyUrl { get; set; }

        /// <summary>
        /// Returns the single instance. It is built by the static initializer on first use of the
        /// class, so an exception thrown by Init surfaces as TypeInitializationException and leaves
        /// the class unusable.
        /// </summary>
        public static AppConfigHelper GetInstance()
        {
            return Instance;
        }

        private static readonly AppConfigHelper Instance = new AppConfigHelper();
        /// <summary>
        /// 构造
        /// </summary>
        private AppConfigHelper()
        {
            // Init runs before the fields below are assigned, so it must not depend on them.
            // PrinterSettings starts empty, and GetPrinterOffset returns (0,0) until entries are
            // added.
            Init();
            MqUri = "<mq-user>:<mq-password>@172.16.50.68:5672";
            Exchange = "iuap-direct-exchange";
            PrinterSettings = new List<PrinterSetting>();
        }
        public string password = "";
        public string MachineNumber;
        public bool IsSPBMChecked;

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Each tax device keeps its own taxinfoSetting.json under a subfolder named by its
            // TaxCardSettingId. The relative path, folder then file name, is passed to
            // ConfigFileHelper to resolve.
            string taxSettingId = AbstractTaxDevice.GetTaxDevice().TaxCardSettingId;
            logger.Info("taxsettingid" + taxSettingId);
            string path = Path.Combine(taxSettingId, TaxinfoSettingFilename);
            Setting = ConfigFileHelper.ReadConfig<InvoiceSetting>(path);
            // 使用读取打印的方法屏蔽
            PrintSetting printSetting = GetPrintSetting();
            // When ReadConfig yields null, a default setting with bZDYT set to true is used, so
            // Setting is never null after Init.
            if (Setting==null)
            {
                Setting = new InvoiceSetting()
                {
                    bZDYT = true
                };
            }
            // A null print setting leaves the PrintSetting that the InvoiceSetting already
            // carries.
            if (printSetting!=null)
            {
                Setting.PrintSetting = printSetting;
            }
            // On HX devices, the HX software folder overrides the saved SoftFolder, but only if it
            // is non-empty and exists on disk.
            if(YYDeviceInfo.GetDeviceName().Equals("HX",StringComparison.OrdinalIgnoreCase))
            {
                string hxSoftFolder = HxConfigHelper.GetHxSoftFolder().HxSoftFolder;
                if (!string.IsNullOrEmpty(hxSoftFolder) && Directory.Exists(hxSoftFolder))
                {
                    Setting.SoftFolder = hxSoftFolder;
                }
            }
            // Refreshes RemainLimitWarn. The returned list is not used here.
            GetFPRemainLimitWarnInfo();
           
        }
        /// <summary>
        /// 打印设置获取方式
        /// </summary>
        /// <returns></returns>
        private static PrintSetting GetPrintSetting()
        {
            Contract.Enums.DeviceType deviceType = AbstractTaxDevice.GetDeviceType();
            string pathName = DevicePrintsettingJson;
            var printSetting = new PrintSetting();
            if(ConfigFileHelper.IsConFileExist(pathName))
            {
                printSetting = ConfigFileHelper.ReadConfig<PrintSetting>(pathName);
            } else
            {
                if (ConfigFileHelper.IsConFileExist(PrintsettingJson))
                {
                    File.Copy(ConfigFileHelper.GetFullConfigFilePath(PrintsettingJson), ConfigFileHelper.GetFullConfigFilePath(pathName));
                }
                printSetting = ConfigFileHelper.ReadConfig<PrintSetting>(PrintsettingJson);
               
            }

            return printSetting;

        }
        /// <summary>
        /// 预览数据生产设置
        /// </summary>
        public static void MatchPreviewConfig()
        {
            if (ConfigFileHelper.ExistConfig() == false)
            {
                var previewSetting = ConfigFileHelper.ReadConfig<PreviewInvoiceSetting>(InvoicesettingJson);
                string deviceName = YYDeviceInfo.GetDeviceName();
                if (previewSetting != null)
                {
                    if (!deviceName.Equals("UKEY", StringComparison.OrdinalIgnoreCase))
                    {
                        InitPrieviewConfig(previewSetting);
                    }
                    else
                    {
                        InitPrieviewConfig(previewSetting);
                    }

                }
            }
        }
        /// <summary>
        /// 初始化开票配置
        /// </summary>
        /// <param name="setting"></param>
        private static void InitPrieviewConfig(PreviewInvoiceSetting setting)
        {
            InitPrintSetting(setting);
            InitPwdConfig(setting);
            InitTaxConfig(setting);
            GetInstance().Init();
        }

        /// <summary>
        /// 重命名
        /// </summary>
        public static void RenameConfig(string fileName)
        {
        }
        /// <summary>
        /// 初始化密码配置
        /// </summary>
        /// <param name="setting"></param>
        public static void InitPwdConfig(PreviewInvoiceSetting setting)
        {
            TaxcardPWDSetting pwdSetting = new TaxcardPWDSetting();
            pwdSetting.TaxPWD = setting.password;
            pwdSetting.CaPassword = setting.CaPassword;
            ConfigFileHelper.SaveConfig<TaxcardPWDSetting>(AbstractTaxDevice.GetTaxDevice().TaxCardSettingId, CardPasswordSetting, pwdSetting);
        }
        /// <summary>
        /// 初始化开票机配置
        /// </summary>
        /// <param name="setting"></param>
        public static void InitTaxConfig(PreviewInvoiceSetting setting)
        {
            InvoiceSetting invoiceSetting = new InvoiceSetting();
            invoiceSetting.BillstationName = setting.BillstationName;
            invoiceSetting.BillstationCode = setting.BillstationCode;
            invoiceSetting.ServicePath = setting.ServicePath;
            invoiceSetting.Skpbh = setting.Skpbh;
            invoiceSetting.SoftFolder = setting.SoftFolder;
            invoiceSetting.Nsrsbh = setting.Nsrsbh;
            invoiceSetting.EquipmentCodeList = setting.EquipmentCodeList;
            invoiceSetting.bZDYT = setting.bZDYT;
            ConfigFileHelper.SaveConfig<InvoiceSetting>(AbstractTaxDevice.GetTaxDevice().TaxCardSettingId, TaxinfoSettingFilename, invoiceSetting);
        }
        /// <summary>
        /// 初始化打印配置
        /// </summary>
        /// <param name="setting"></param>
        private static void InitPrintSetting(PreviewInvoiceSetting setting)
        {
            PrintSetting printSetting = new PrintSetting();
            printSetting.bPrint = setting.bPrint;
            printSetting.TMargin = setting.TMargin;
            printSetting.LMargin = setting.LMargin;
            printSetting.LMarginZP = setting.LMarginZP;
            printSetting.TMarginZP = setting.TMarginZP;
            printSetting.TMarginJDC = setting.TMarginJDC;
            printSetting.LMarginJDC = setting.LMarginJDC;
            printSetting.PrinterName = setting.PrinterName;
            printSetting.PrinterNameJDC = setting.PrinterNameJDC;
            printSetting.PrinterNameESC = setting.PrinterNameESC;
            printSetting.PrinterNameJP = setting.PrinterNameJP;
            printSetting.PrinterNameZP = setting.PrinterNameZP;
            printSetting.PrinterNamePTQD = setting.PrinterNamePTQD;
            printSetting.PrinterNameZPQD = setting.PrinterNameZPQD;
            ConfigFileHelper.SaveConfig<PrintSetting>(DevicePrintsettingJson, printSetting);
        }
        /// <summary>
        /// 获取设置
        /// </summary>
        /// <returns></returns>
        public Settings GetSettings()
        {
            var settings = ConfigFileHelper.ReadConfig<Settings>(SettingFileName);
            if (settings != null) return settings;
            return Settings.Default();
        }

        /// <summary>
        /// Skips the write when NeedSave() is false. Otherwise it sets IsUrlUnified to "Y" on the
        /// caller's own object before saving it.
        /// </summary>
        public void SaveSettings(Settings settings)
        {
            if (!settings.NeedSave()) return;
            settings.IsUrlUnified = "Y";
            ConfigFileHelper.SaveConfig(SettingFileName, settings);
        }
        /// <summary>
        /// 保存剩余额度预警数据
        /// </summary>
        /// <param name="settings"></param>
        public void SaveFPRemainLimitWarnInfo(List<Contract.Models.RemainLimitWarnInfo> settings)
        {
            // The lock on the instance keeps writes made through this method from running at the
            // same time. GetFPRemainLimitWarnInfo reads without taking it.
            lock (this)
            {
                ConfigFileHelper.SaveConfig(RemainLimitWarnJson, settings);
            }
        }
        /// <summary>
        /// 获取剩余额度预警数据
        /// </summary>
        /// <returns></returns>
        public List<Contract.Models.RemainLimitWarnInfo> GetFPRemainLimitWarnInfo()
        {
            // The empty list is replaced at once, so after the call RemainLimitWarn is whatever
            // ReadConfig returned.
            RemainLimitWarn = new List<Contract.Models.RemainLimitWarnInfo>();
            List<Contract.Models.RemainLimitWarnInfo> settings = ConfigFileHelper.ReadConfig<List<Contract.Models.RemainLimitWarnInfo>>(RemainLimitWarnJson);
            RemainLimitWarn = settings;
            return settings;
        }
        /// <summary>
        /// 获取启用设置
        /// </summary>
        /// <returns></returns>
        public EnableSettings GetEnableSettings()
        {
            var settings = ConfigFileHelper.ReadConfig<EnableSettings>(enableSetting);
            if (settings != null)
            {
                if (string.IsNullOrEmpty(settings.KillBw))
                {
                    settings.KillBw = "Y";
                }
                if (string.IsNullOrEmpty(settings.EnableSetVolume))
                {
                    settings.EnableSetVolume = "N";
                }
                ConfigFileHelper.SaveConfig(enableSetting, settings);
                return settings;
            }
            ConfigFileHelper.SaveConfig(enableSetting, EnableSettings.Default());
            return EnableSettings.Default();
        }
        /// <summary>
        /// 重新获取开票配置(一般情况 基础资料重新获取调用)
        /// </summary>
        public void ResetInvoiceSetting(List<Contract.Models.Billingstation> billingstations)
        {
            if (billingstations == null) return;
            var station = billingstations.FirstOrDefault(p => p.Stationcode == Setting.BillstationCode);
            if (station == null && billingstations.Count > 0)
            {
                station = billingstations[0];
            }
            if (station != null)
            {
                Setting.BillstationName = station.Name;
                Setting.BillstationCode = station.Stationcode;
                Setting.Nsrsbh = station.Nsrsbh;
                //如果开票机为空，则取开票机列表第一个

                Contract.Models.Taxmech selectEquipmentInfo = station.Taxmeches.FirstOrDefault(p => p.Mechcode == Setting.EquipmentCode);
                if (selectEquipmentInfo == null && station.Taxmeches.Count > 0)
                {
                    selectEquipmentInfo = station.Taxmeches[0];
                }
                Setting.EquipmentCode = selectEquipmentInfo != null ? selectEquipmentInfo.Mechcode : string.Empty;
            }

            else
            {
                Setting.BillstationName = string.Empty;
                Setting.BillstationCode = string.Empty;
                Setting.Nsrsbh = string.Empty;
                Setting.EquipmentCode = string.Empty;
            }
        }

        /// <summary>
        /// BW executables are checked first, so a folder holding executables of both families is
        /// reported as BW. A null or empty folder, or a folder with none of the listed files, gives
        /// NONE.
        /// </summary>
        public equipmentType SoftFolderType(string softFolder)
        {
            if (string.IsNullOrEmpty(softFolder))
            {
                return equipmentType.NONE;
            }
            string SKP_EXE = Path.Combine(softFolder, "kp.exe");
            string NEWSKKP_EXE = Path.Combine(softFolder, "newskkp.exe");
            string DBillSoft_EXE = Path.Combine(softFolder, "DbillSoft.exe");
            string UBillSoft_EXE = Path.Combine(softFolder, "UbillSoft.exe");
            string skp_EXE = Path.Combine(softFolder, "skp.exe");
            string UKeyKp_EXE = Path.Combine(softFolder, "UKeyKp.exe");
            string MainExecute_EXE = Path.Combine(softFolder, "MainExecute.exe");
            string Skfp_EXE = Path.Combine(softFolder, "Bin/skfp.exe");
            string Power = Path.Combine(softFolder, "Bin", "Aisino.Framework.Startup.exe");
            if (File.Exists(SKP_EXE) || File.Exists(NEWSKKP_EXE) || File.Exists(skp_EXE) || File.Exists(UKeyKp_EXE) || File.Exists(DBillSoft_EXE) || File.Exists(UBillSoft_EXE))
            {
                return equipmentType.BW;
            }
            else if (File.Exists(MainExecute_EXE) || File.Exists(Skfp_EXE) || File.Exists(Power))
            {
                return equipmentType.HX;
            }
            else
            {
                return equipmentType.NONE;
            }
        }

        /// <summary>
        /// 保存开票配置
        /// </summary>
        public void SaveSettings(InvoiceSetting invoiceSetting)
        {
            SaveSettings(invoiceSetting, true);
        }

        /// <summary>
        /// 保存开票配置
        /// </summary>
        public void SaveSettings(InvoiceSetting invoiceSetting, bool isCheckValid)
        {
            if (isCheckValid)
            {
                var result = invoiceSetting.CheckValid();
                if (!string.IsNullOrEmpty(result))
                {
                    NoticeEventClass.ShowPopMsg(result, "提示");
                    return;
                }
            }
            Setting = invoiceSetting;
            logger.Info("SaveSettings Setting.SoftFolder:" + Setting.SoftFolder);
            ConfigFileHelper.SaveConfig(AbstractTaxDevice.GetTaxDevice().TaxCardSettingId, TaxinfoSettingFilename, invoiceSetting);
            ConfigFileHelper.SaveConfig(DevicePrintsettingJson, invoiceSetting.PrintSetting);
        }
        /// <summary>
        /// 获取当前开票机信息
        /// </summary>
        /// <returns></returns>
        public Contract.Models.Taxmech GetCurrntTaxmech()
        {
            var billingstation = GetCurrentBillingstation();
            if (billingstation == null)
            {
                return null;
            }
            return billingstation.Taxmeches.FirstOrDefault(p => p.Mechcode == GetInstance().Setting.EquipmentCode);
        }
        /// <summary>
        /// 获取当前办税点配置
        /// </summary>
        /// <returns></returns>
        public Contract.Models.Billingstation GetCurrentBillingstation()
        {
            if (Setting == null)
            {
                return null;
            }
            if (Billingstations == null || Billingstations.Count == 0)
            {
                return null;
            }
            return Billingstations.FirstOrDefault(p => p.Stationcode == Setting.BillstationCode);

        }
        /// <summary>
        /// 验证IP地址
        /// </summary>
        /// <param name="ipAddress">IP地址字符串</param>
        /// <returns></returns>
        public static bool ValidateIPAddress(string ipAddress)
        {
            Regex rx = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            if (ipAddress != "" && rx.IsMatch(ipAddress.Trim()))
                return true;
            return false;
        }

        /// <summary>
        /// 获取基础请求域名(带http[s]协议)
        /// </summary>
        /// <returns></returns>
        public string GetBaseUrl()
        {
            return GetInstance().RealDomainUrl;
        }

        /// <summary>
        /// 获取基础请求域名(带http[s]协议)
        /// </summary>
        /// <returns></returns>
        public string GetBaseUrl(string strDomain = null, string strPort = null)
        {
            if (string.IsNullOrEmpty(strPort))
            {
                strPort = GetInstance().GetSettings().Port;
            }
            if (string.IsNullOrEmpty(strDomain))
            {
                strDomain = GetInstance().GetSettings().IpAddress;
            }

            // Only one trailing slash is removed.
            if (strDomain.Substring(strDomain.Length - 1, 1).Equals("/"))
            {
                strDomain = strDomain.Substring(0, strDomain.Length - 1);
            }
            string url = AnalysisUrl(strDomain, strPort);
            // A domain that already has a scheme keeps it, with the port inserted by AnalysisUrl.
            if (strDomain.StartsWith("https://") || strDomain.StartsWith("http://"))
            {
                return url;
            }
            // This one fixed domain gets https and no port.
            if (strDomain.Equals("einvoice.example"))
            {
                return "https://" + strDomain;
            }
            return "http://" + url;
        }
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="url"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public string AnalysisUrl(string url, string port)
        {
            string domain = "";
            string dir = "";
            Regex reg = new Regex(@"(?imn)(?<do>(https://|http://|)[^/]+)?(?<dir>/*([^/]+/)*([^/.]*$)?)");
            MatchCollection matches = reg.Matches(url);
            if (matches.Count > 0)
            {
                domain = matches[0].Groups["do"].ToString();
                dir = matches[0].Groups["dir"].ToString();
            }

            return domain + ":" + port + dir;
        }
        /// <summary>
        /// 获取服务器域名
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetServerAddr(string url)
        {

            Regex reg = new Regex(@"(?imn)(?<do>(https://|http://|)[^/]+)(?<dir>/([^/]+))*");
            return reg.Match(url).Groups["do"].Value;
        }

        /// <summary>
        /// Tries names from longest to shortest, so the most specific name wins. For example, with
        /// "HP" and "HP LaserJet" configured, printer "HP LaserJet 1020" matches "HP LaserJet".
        /// Matching is a case-insensitive substring test. Because of the sort, empty names come
        /// last, so the break on an empty name happens only after every non-empty name has been
        /// tried. Names must be non-null for the sort.
        /// </summary>
        public Point GetPrinterOffset(string strPrinter)
        {
            Point point = new Point(0, 0);
            foreach (var setting in PrinterSettings.OrderByDescending(u=>u.Name.Length))
            {
                logger.Info("PrinterSettings:" + setting.Name+",strPrinter: "+ strPrinter);
                if (string.IsNullOrEmpty(strPrinter))
                {
                    break;
                }
                if (string.IsNullOrEmpty(setting.Name))
                {
                    break;
                }
                if (strPrinter.ToUpper().IndexOf(setting.Name.ToUpper()) != -1)
                {
                    // X takes Top and Y takes Left.
                    point.X = setting.Top;
                    point.Y = setting.Left;
                    logger.Info("setting.Top:" + setting.Top.ToString() + ",setting.Left" + setting.Left.ToString());
                    return point;
                }
            }
            return point;
        }

        /// <summary>
        /// Throws on an empty array and throws FileNotFoundException when none of the files exist.
        /// Among existing files it keeps the newest LastWriteTime, skipping zero-length files as
        /// challengers. The first existing file is the starting candidate, so it is returned, even
        /// if empty, when no non-empty file is newer. A tie keeps the earlier file in array order.
        /// </summary>
        public static FileInfo GetLasteModifiedFile(string[] filenames)
        {
            if (filenames.Length < 1)
            {
                throw new Exception("输入文件数目为空");
            }
            var infos = new List<FileInfo>();
            foreach (var filename in filenames)
            {
                if(!File.Exists(filename))
                {
                    continue;
                }
                infos.Add(new FileInfo(filename));
            }
            if(infos.Count<1)
            {
                throw new FileNotFoundException("输入文件均不存在");
            }
            var fileinfo = infos[0];
            for (int i = 0; i < infos.Count; i++)
            {
                //文件大小为0，忽略
                var info = infos[i];
                if (info.Length <= 0)
                {
                    logger.Info("文件：" + info.Name + "大小为0，忽略此文件");
                    continue;
                }
                if (fileinfo.LastWriteTime < info.LastWriteTime)
                {
                    fileinfo = info;
                }
            }
            return fileinfo;
        }
        /// <summary>
        /// Builds candidate names as &lt;folder&gt;\&lt;Nsrsbh&gt;\&lt;SKPBH&gt;&lt;suffix&gt;.dat.
        /// 百旺金税卡接口 gets four candidates, with the _V2 file first so it wins ties in
        /// GetLasteModifiedFile. 航天UKEY接口 gets only the _UKEY file, and any other device type
        /// throws.
        /// </summary>
        private string[] GetAllVersionfiles(string softfolder)
        {
            string[] files;
            var tax = AbstractTaxDevice.GetTaxDevice();
            Contract.Enums.DeviceType deviceType = AbstractTaxDevice.GetDeviceType();
            string file = Path.Combine(softfolder, tax.Nsrsbh, tax.SKPBH + ".dat");
            string file_V2 = Path.Combine(softfolder, tax.Nsrsbh, tax.SKPBH + "_V2.dat");
            string file_V3 = Path.Combine(softfolder, tax.Nsrsbh, tax.SKPBH + "_V3.dat");
            string file_ukey = Path.Combine(softfolder, tax.Nsrsbh, tax.SKPBH + "_UKEY.dat");
            string file_v5 = Path.Combine(softfolder, tax.Nsrsbh, tax.SKPBH + "_V5.dat");
            var devicename = YYDeviceInfo.GetDeviceName();
            if (deviceType == Contract.Enums.DeviceType.百旺金税卡接口)
            {
                files = new string[] { file_V2, file, file_V3, file_v5 };
            }
            else if (deviceType == Contract.Enums.DeviceType.航天UKEY接口)
            {
                files = new string[] { file_ukey };
            }
            else
            {
                throw new Exception("设备为非百望系设备");
            }
            return files;
        }
        /// <summary>
        /// 获取百望系版本号(带历史文件,加_old字样的文件)
        /// </summary>
        /// <returns></returns>
        public BWVersion GetBWSoftVersionAndDBfilename(string softfolder, out string dbfilename)
        {
            string trimmedFolder = softfolder.TrimEnd(new[] { '\\' });
            DirectoryInfo parent = Directory.GetParent(trimmedFolder);
            var userDataFolder = Path.Combine(parent.FullName, "userData");
            string files_path;
            FileInfo fileinfo = null;
            if (System.IO.Directory.Exists(userDataFolder))
            {
                files_path = userDataFolder;
                // Only FileNotFoundException falls back to the software folder. The device-type
                // exception from GetAllVersionfiles propagates.
                var files = GetAllVersionfiles(files_path);
                try
                {
                    fileinfo = GetLasteModifiedFile(files);
                }
                catch (FileNotFoundException)
                {
                    // 如果userdata文件夹下缺少对应文件则从skfp文件夹来
                    logger.Info("新数电数据not userData");
                }
            }
            if (fileinfo == null)
            {
                files_path = softfolder;
                var files = GetAllVersionfiles(files_path);
                // If no candidate exists here either, FileNotFoundException reaches the caller.
                fileinfo = GetLasteModifiedFile(files);
            }

            Contract.Enums.DeviceType deviceType = AbstractTaxDevice.GetDeviceType();
            // UKey devices report UKey whatever the file name.
            if (deviceType == Contract.Enums.DeviceType.航天UKEY接口)
            {
                dbfilename = fileinfo.FullName;
                return BWVersion.UKey;
            }
            var path = fileinfo.FullName;
            dbfilename = path;
            // The version comes from the newest file's suffix, checked in the order _V3, _V2, _V5.
            // A plain .dat file gives V1.
            if (path.Contains("_V3.dat"))
            {
                return BWVersion.V3;
            }
            if (path.Contains("_V2.dat"))
            {
                return BWVersion.V2;
            }
            if (path.Contains("_V5.dat"))
            {
                return BWVersion.V5;
            }
            else
            {
                return BWVersion.V1;
            }
        }
    }
}
