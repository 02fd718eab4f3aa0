/*
 * Builds and drives a settings card for a billing station whose tax software and tax device the
 * card sets up. The constructor runs InitInvoiceSetting, which loads the area-to-domain map, then
 * the billing stations, then the UI. Loading the stations switches the domain and machine list to
 * the selected station. Changing the station recomputes the BKP and BRZ flags, and those flags
 * decide which UI groups are visible. Picking a software folder fills the operators and print
 * margins on a background task, and applying checks the inputs and saves them. Starting the
 * service brings up the MQ, IM and monitor services and the tax device upload, and stopping takes
 * them down in the reverse direction. Shared state mostly lives in the AppConfigHelper singleton,
 * so its Setting, DicDomains, Domain, Port and Skpbh must be filled before the methods that read
 * them run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using System.Windows.Input;
using peldavik.windows.dzfp.BillingAssistant.Concorrent;
using peldavik.windows.dzfp.BillingAssistant.Models;
using peldavik.windows.dzfp.BillingAssistant.Validate;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.CardSettings;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Business;
using peldavik.windows.dzfp.Business.GetCurFpInfo;
using peldavik.windows.dzfp.Business.IM;
using peldavik.windows.dzfp.Business.Msg.Process;
using peldavik.windows.dzfp.Business.Offline;
using peldavik.windows.dzfp.Business.TaxCardService;
using peldavik.windows.dzfp.Business.ValidateMethod;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Logs;
using peldavik.windows.dzfp.Common.Version;
using peldavik.windows.dzfp.Contract.DAO;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.GatherEinvoice.Dialog;
using peldavik.windows.dzfp.GatherEinvoice.Model;
using peldavik.windows.dzfp.GatherEinvoice.MQ;
using peldavik.windows.dzfp.Monitor.monitor;
using peldavik.windows.dzfp.TaxDevice;
using peldavik.windows.dzfp.Log;
using peldavik.windows.dzfp.Asset.Controls;
namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// Overrides the CardSettingBase lifecycle: InitInvoiceSetting, InitDevice, DoApplySettings,
    /// GetSkpDeviceType, StopService and ProcessWhenClosed; all other members here serve these
    /// entry points.
    /// </summary>
    public class BwServerSettingCardViewModel : CardSettingBase
    {
        /// <summary>
        /// One NLog logger named after this class and shared by every instance.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private UsbDetector usbDetector;
        /// <summary>
        /// 上传密钥失败
        /// </summary>
        private const bool FAIL_TO_APPLY = false;
        /// <summary>
        /// 上传密钥成功
        /// </summary>
        private const bool SUCCESS_TO_APPLY = true;
        private CheckHXUpdateProcess checkHXUpdateProcess;

        public ICommand SelectionChangedCommand
        {  
            get
            {
                // A new RelayCommand is built each time the property is read. The command
                // parameter is ignored, and SelectedBiStation is read instead.
                return new GalaSoft.MvvmLight.Command.RelayCommand<object>((obj) => { 
                  
                    IsZDYT();
                    OnKPOrRzInfoModify(SelectedBiStation);
                    // Runs after the flags are recomputed, because ChangeBillStationName uses BKP
                    // and BRZ to decide whether to show the busy indicator.
                    ChangeBillStationName(SelectedBiStation);
                });
            }
        }

        public ICommand BZDYTCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<object>((obj) =>
                {
                   //是否指定优特选择框
                });
            }
        }

        /// <summary>
        /// The tax software's folder the user picks: it is taken once the billing software in it
        /// matches the station's taxpayer, and its operators and margins fill the card.
        /// </summary>
        public ICommand SoftFolderCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<object>((obj) =>
                {
                    // The picker opens at the current SoftFolderPath and accepts only an existing
                    // folder; cancelling leaves everything unchanged.
                    var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog { IsFolderPicker = true, EnsurePathExists = true, InitialDirectory = SoftFolderPath };
                    if (dialog.ShowDialog() != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok) { return; }
                    string path = dialog.FileName;
                    // A folder whose type is NONE is rejected on the UI thread, before any
                    // background work, busy indicator or panel freeze.
                    if (AppConfigHelper.GetInstance().SoftFolderType(path) == equipmentType.NONE)
                    {
                        DialogHelper.ShowOK("税控软件目录不合法", "提示");
                        return;
                    }
                    // The busy indicator and the frozen panel are both undone in the continuation,
                    // whether the task faults, returns false or returns true.
                    BusyProgressVis = Visibility.Visible;
                    FreezeTaxInfoPanel();
                    // The tax number is read on the UI thread before the task starts, so the task
                    // checks the station selected at click time.
                    string nsrsbh = SelectedBiStation.Nsrsbh;
                    // overwriteUISetting is true, so the software's operators and its
                    // offset-adjusted margins replace whatever the card shows.
                    Task.Factory.StartNew(() => FetchBasicInfoIfMatched(nsrsbh, path, true, true)).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            // t.Exception is an AggregateException, and its InnerException is the
                            // error FetchBasicInfoIfMatched logged and rethrew, for example a
                            // FormatException from a non-numeric margin.
                            SetStatus(string.Format("无法从税控软件目录中获取信息:{0}", t.Exception.InnerException.Message));
                        }
                        else if (t.Result)
                        {
                            // The chosen path is kept only when the fetch returns true. A missing
                            // database file or an undetected device returns false and leaves the
                            // old path in place.
                            SoftFolderPath = path;
                        }
                        BusyProgressVis = Visibility.Collapsed;
                        UnFreezeTaxInfoPanel();
                    });
                });
            }
        }

        /// <summary>
        /// Compares only the major part of the OS version; the minor and build numbers are ignored.
        /// </summary>
        private bool IsOSXp()
        {
            return Environment.OSVersion.Version.Major == 5;
        }
       
        /// <summary>
        /// 切换税号
        /// </summary>
        /// <param name="selectItem"></param>
        private void SwitchInfoByBillStation(Billingstation selectItem)
        {         
            // Hooks are told about the switch before the domain lookup, so they run even when the
            // area has no domain.
            compositeHooks.OnSwitchBillStation(new LifeCycleArgs()
            {
                Context=selectItem.Nsrsbh
            });
            // The area name derived from the tax number is the key into DicDomains, which
            // InitlizeTaxInfo fills from AQJR.ini; that method must run first.
            string key = AreaUtils.getAreaNameByNsrsbh(selectItem.Nsrsbh);       
            if (!AppConfigHelper.GetInstance().DicDomains.ContainsKey(key))
            {
                DialogHelper.ShowOK("未查找到税号所在地区的税局域名", "提示");
                return;
            }
            SelectedAQJR = key;
            //启用税号,更新域名
            var aqjrStr = AppConfigHelper.GetInstance().DicDomains[key];
            var aqjrArr = aqjrStr.Split(':');
            AppConfigHelper.GetInstance().Domain = aqjrArr[0] + ":" + aqjrArr[1];
            if (aqjrArr.Length < 3)
            {
                AppConfigHelper.GetInstance().Port = "443";
            }
            else
            {
                AppConfigHelper.GetInstance().Port = aqjrArr[2];
            }
            //切换税号之后，开票和认证机型要发生变化
            var setting = AppConfigHelper.GetInstance().Setting;
            List<Taxmech> results = new List<Taxmech>();

            if (AppConfigHelper.GetInstance().Setting!= null)
            {
                // With no code list, at most one machine is kept: the first one whose Mechcode
                // equals the single EquipmentCode.
                if (setting.EquipmentCodeList.Count == 0) {
                    var first = selectItem.Taxmeches.FirstOrDefault(p => p.Mechcode == setting.EquipmentCode);
                    if (first != null) results.Add(first);
                }
                else {
                    // With a code list, machines of selectItem whose code is listed are kept only
                    // if SelectedBiStation has a machine with the same DisplayName. When called
                    // from InitlizeBillingstations, both are the same station.
                    var filter = selectItem.Taxmeches.Where(p => setting.EquipmentCodeList.Contains(p.Mechcode)).ToList();
                    var stationTaxmeches = SelectedBiStation.Taxmeches;
                   
                    foreach (var item in filter)
                    {
                        if (stationTaxmeches.Where(x=>(x.DisplayName== item.DisplayName)).Count() > 0) { results.Add(item); }
                    }
                }
            }
            
            // SelectedTaxmeches is replaced only when something matched, so an empty result keeps
            // the previous machines. DoStopService reports these machines as unconnected.
            if (results.Count > 0) SelectedTaxmeches = new ObservableCollection<Taxmech>(results);            
        }

        /// <summary>
        /// //保存点号所在地址，是后续点号服务器读取配置删除设备的关键
        /// </summary>
        /// <param name="selectItem"></param>
        private void ChangeBillStationName(Billingstation selectItem) {

            // The log context gets the new tax number and station name before the switch, so
            // entries written during the switch carry them.
            LogContext.Instance.Holder.TaxNSRSBH = selectItem.Nsrsbh;
            LogContext.Instance.Holder.TaxBillStationName = selectItem.Name;
            try
            {
                // SwitchInfoByBillStation can return early when the area has no domain; this
                // method still goes on to read the folder and settings.
                SwitchInfoByBillStation(selectItem);
                // The folder read from this instance becomes SoftFolderPath, unless the saved
                // settings below replace it.
                Hxzt.BW bw = Hxzt.BW.CreateInstance(string.Empty);
                SoftFolderPath = bw.Directory;
                // The busy indicator is shown in every case except verification-only, where BKP is
                // false and BRZ is true.
                if (BKP || !BRZ) BusyProgressVis = Visibility.Visible;
                var setting = AppConfigHelper.GetInstance().Setting;
                // Only the in-memory setting is updated here; nothing is saved. A null Setting
                // throws here and ends in the catch below.
                setting.SoftFolder = SoftFolderPath;
                //系统预览、选择开票或无认证，使用配置文件 
                    if (!string.IsNullOrWhiteSpace(setting.Nsrsbh) && setting.Nsrsbh.Equals(selectItem.Nsrsbh))
                    {
                        //使用配置参数
                        UpdateUIByConfig(setting);
                    }                             
                
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so a station change never raises an
                // error to the command.
                logger.Error("ChangeBillStationName Exception:" + ex.Message + "," + ex.StackTrace);
            }
        }

        private void FreezeTaxInfoPanel() {
            TaxInfoEnable = false;
        }
        /// <summary>
        /// 当前软件对应的税号和选择的税号匹配
        /// </summary>
        private bool CheckNsrsbhMatchesSoftDir(string nsrsbh, string softwareDir, bool showMsgBox = true)
        {
            // A blank tax number or a missing folder returns false quietly, with no dialog and no
            // status text.
            if (string.IsNullOrWhiteSpace(nsrsbh)) {                        
                return false;
            }
            if (string.IsNullOrWhiteSpace(softwareDir) || !Directory.Exists(softwareDir)) {                
                return false;    
            }
            
            // Apart from the blank check, the tax number plays no part in the result; it depends
            // only on FindDBFile returning a non-empty path for the folder.
            var dbFile = DBHelper.FindDBFile(softwareDir);
            if (dbFile == "")
            {
                var msg = FindString("NotMatched_SoftwareWithNsrsbh");
                // The dialog is posted to the dispatcher because this method also runs on the
                // background task from SoftFolderCommand. SetStatus runs on the caller's thread.
                if (showMsgBox) Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                 {
                     DialogHelper.ShowOK(msg, "提示");
                 }));
                SetStatus(msg);
                return false;
            }
            else
            {
                return true;
            }
        }
        private void MessageBoxShowInUIThread(string message)
        {
            // BeginInvoke queues the dialog and returns at once, so the caller does not wait for
            // the user to close it.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
             {
                 DialogHelper.ShowOK(message, "提示");
             }));
        }
        /// <summary>
        /// 在配置文件中的skpbh和插入的税控盘对应的skpbh是否一致
        /// </summary>
        /// <returns>如果插入的税控盘没有skpbh则返回false</returns>
        private bool CurrentDeviceIsInSetting()
        {
            string skpbhInSetting = AppConfigHelper.GetInstance().Setting.Skpbh;
            string skpbhCurrentDevice = AppConfigHelper.GetInstance().Skpbh;
            // A blank device number returns false even when the saved number is blank too.
            if (string.IsNullOrWhiteSpace(skpbhCurrentDevice)) return false;
            // string.Equals(string) is an ordinal, case-sensitive comparison.
            return skpbhCurrentDevice.Equals(skpbhInSetting);
        }
        /// <summary>
        /// 如果当前打开的纳税人识别号和所选择的软件对应的专票客户端对应的这个企业的nsrsbh一致
        /// 就填充UI (因为要把当前认证的机型显示出来)
        /// </summary>
        private bool FetchBasicInfoIfMatched(string nsrsbh, string softwareDir, bool overwriteUISetting, bool showErrMsgBox = true)
        {
            // The folder check runs first, so a folder without a database returns false before the
            // device is probed.
            if (!CheckNsrsbhMatchesSoftDir(nsrsbh, softwareDir, showErrMsgBox)) return false;
            if (isUnknownDevice()) //如果税控盘插没有插入 isUnknownDevice()
            {
                MessageBoxShowInUIThread("无法检测到税控盘。");//没有插入税控盘
                return false;
            }

            try
            {
                // Any failure from here on is logged and rethrown, so the caller sees the
                // exception rather than a false result.
                var bw = Hxzt.BW.CreateInstance(softwareDir);

                var password = bw.CertPassword;
                var czyList = bw.CzyList;//认证机型操作员
                var skpkl = bw.Skpkl;
                if (overwriteUISetting)
                {
                    // The operator list is replaced only when the software reports at least one
                    // operator, and the first operator becomes the selection.
                    if (czyList != null && czyList.Count > 0)
                    {
                        Czy.Clear();
                        czyList.ForEach(x =>
                        {
                            Czy.Add(x);
                        });                       
                        SelectedCzy = czyList[0];
                    }
                    //查询控件类型 
                    var offsetPT = AppConfigHelper.GetInstance().GetPrinterOffset(bw.PTPrinterName);
                    TopMarginPT = Convert.ToString(Convert.ToInt32(bw.PTTopMargin) + offsetPT.X);
                    LeftMarginPT = Convert.ToString(Convert.ToInt32(bw.PTLeftMargin) + offsetPT.Y);
                    var offsetZP = AppConfigHelper.GetInstance().GetPrinterOffset(bw.ZPPrinterName);
                    TopMarginZP = Convert.ToString(Convert.ToInt32(bw.ZPTopMargin) + offsetZP.X);
                    LeftMarginZP = Convert.ToString(Convert.ToInt32(bw.ZPLeftMargin) + offsetZP.Y);
                    var offsetJDC = AppConfigHelper.GetInstance().GetPrinterOffset(bw.JDCPrinterName);
                    TopMarginJDC = Convert.ToString(Convert.ToInt32(bw.JDCTopMargin) + offsetJDC.X);
                    LeftMarginJDC = Convert.ToString(Convert.ToInt32(bw.JDCLeftMargin) + offsetJDC.Y);

                }
                else
                {
                    if (czyList!=null&&czyList.Count>0)
                    {
                        Czy.Clear();
                        czyList.ForEach(x =>
                        {
                            Czy.Add(x);
                        });
                        SelectedCzy = czyList[0];
                    }
                    // In this branch, only blank margins are filled. The software's raw values are
                    // copied without any printer offset, and the list margins are filled as well.
                    if (string.IsNullOrWhiteSpace(TopMarginPT))
                        TopMarginPT = bw.PTTopMargin;
                    if (string.IsNullOrWhiteSpace(LeftMarginPT))
                        LeftMarginPT = bw.PTLeftMargin;

                    if (string.IsNullOrWhiteSpace(TopMarginZP))
                        TopMarginZP = bw.ZPTopMargin;
                    if (string.IsNullOrWhiteSpace(LeftMarginZP))
                        LeftMarginZP = bw.ZPLeftMargin;

                    if (string.IsNullOrWhiteSpace(TopMarginJDC))
                        TopMarginJDC = bw.JDCTopMargin;
                    if (string.IsNullOrWhiteSpace(LeftMarginJDC))
                        LeftMarginJDC = bw.JDCLeftMargin;

                    if (string.IsNullOrWhiteSpace(TopMarginPTQD))
                        TopMarginPTQD = bw.PTQDTopMargin;
                    if (string.IsNullOrWhiteSpace(TopMarginZPQD))
                        TopMarginZPQD = bw.ZPQDTopMargin;
                }
            }
            catch (Exception exception)
            {
                // The error is logged with its inner exception and rethrown.
                logger.Error("Message: " + exception.Message + " StackTrace: " + exception.StackTrace + " InnerException: " + exception.InnerException?.ToString());
                throw exception;
            }
            return true;
        }


        private void UnFreezeTaxInfoPanel()
        {
            TaxInfoEnable = true;
        }
        /// <summary>
        /// 使用AppConfig中的配置来填充UI
        /// </summary>
        /// <param name="setting"></param>
        private void UpdateUIByConfig(InvoiceSetting setting)
        {
            // Copies the saved configuration into the card, including the operator, print
            // settings, service path, folder, server address, terminal and key password.
            SelectedCzy = setting.Czy;
            InitlizePrintSetting(setting.PrintSetting);
            ServicePath = setting.ServicePath;
            SoftFolderPath = setting.SoftFolder;
            BWServerIP = setting.BWServerIP;
            BWServerPort = setting.BWServerPort;
            TerminalIdentify = setting.TerminalIdentify;
            KeyPassword=setting.KeyPassword;
        }

        

        /// <summary>
        /// All loading runs synchronously inside the constructor, so its dialogs can appear while
        /// the card is being created.
        /// </summary>
        public BwServerSettingCardViewModel()
        {
           
            InitInvoiceSetting();
            
            // The handler is attached to a static event, so the event keeps a reference to this
            // instance.
            NoticeEventClass.RestartTokenMonitor += RestartTokenMonitor;
        }

        private void IndicateDetectingUsb()
        {
            SetStatus("检测税控盘...");
        }
        private void IndicateDeviceLeave()
        {
            SetStatus("税控盘已拔出");
        }
        private void IndicateDeviceArrive()
        {
            SetStatus("百望税控盘已插入");
        }

        public void InitlizeTaxInfo()
        {
            AppConfigHelper.GetInstance().GetEnableSettings();
            // Both files are read from the application base directory: config\config.txt becomes
            // ConfigFile, and AQJR.ini supplies the domain map whose keys fill the AQJR choices.
            string config = AppDomain.CurrentDomain.BaseDirectory + @"config\" + "config.txt";
            AppConfigHelper.GetInstance().ConfigFile = GetMapFile(config);
            //选择安全接入服务器
            string file = AppDomain.CurrentDomain.BaseDirectory + @"AQJR.ini";
            logger.Info("读取税局配置文件：" + file);
            var domains = GetMapFile(file);
            AppConfigHelper.GetInstance().DicDomains = domains;
            AQJR = new ObservableCollection<string>(domains.Keys.ToList());
            // 按现在的需求是根据选择的企业所在的地域，来自动分配对应的服务器域名地址
            string key = AreaUtils.getAreaNameByNsrsbh(AppConfigHelper.GetInstance().Setting.Nsrsbh);
            // When the area is missing, Domain and Port keep their earlier values and SelectedAQJR
            // is not set.
            if (!domains.ContainsKey(key))
            {
                DialogHelper.ShowOK("未查找到税号所在地区的税局域名2", "提示");
                return;
            }
            SelectedAQJR = key;
            //启用当前选择税号，更新域名
            var aqjrStr = domains[key];
            var aqjrArr = aqjrStr.Split(':');
            AppConfigHelper.GetInstance().Domain = aqjrArr[0] + ":" + aqjrArr[1];
            if (aqjrArr.Length < 3)
            {
                AppConfigHelper.GetInstance().Port = "443";
            }
            else
            {
                AppConfigHelper.GetInstance().Port = aqjrArr[2];
            }

        }

        public override void InitInvoiceSetting()
        {
            // The order matters. Stations need DicDomains from InitlizeTaxInfo, and InitlizeUi
            // reads the SelectedBiStation set by InitlizeBillingstations.
            InitlizeTaxInfo();
            InitlizeBillingstations();
            InitlizeUi();
        }

        public override bool InitDevice()
        {
            // Always returns true; exceptions from InitIfBwDevice propagate to the caller.
            InitIfBwDevice();
            return true;
        }

        /// <summary>
        /// 根据IsVatCheck IsInvoice来设置对应的UI元素的可见性
        /// 当IsInvoice=Y并Isvatcheck=N时显示GroupBox_SoftFolder
        /// 当IsInvoice=Y并IsVatcheck=Y时显示GroupBox_SoftFolder、GroupBox_JDCPrinter、GroupBox_PTPrinter、GroupBox_ZPPrinter、GroupBox_PTQDPrinter、GroupBox_ZPQDPrinter
        /// 当IsVatcheck=Y并IsInvoice=N时隐藏GroupBox_SoftFolder
        /// 当IsVatcheck=N并IsInvoice=N时隐藏GroupBox_SoftFolder、GroupBox_JDCPrinter、GroupBox_PTPrinter、GroupBox_ZPPrinter、GroupBox_PTQDPrinter、GroupBox_ZPQDPrinter。
        /// </summary>
        private void InitlizeUi()
        {
            var setting = AppConfigHelper.GetInstance().Setting;
            
            // Collapsed first; OnKPOrRzInfoModify makes it visible again when the station allows
            // invoicing.
            SoftFolderVis = Visibility.Collapsed;           
            if (setting != null)
            {
                UpdateUIByConfig(setting);              
                OnKPOrRzInfoModify(SelectedBiStation);
            }
            AppConfigHelper.GetInstance().GetEnableSettings();
            // The device number is read in every case except verification-only. A failure is only
            // logged and shown in the status, and Skpbh keeps its old value.
            if (BKP || !BRZ)
            {
                try
                {
                    var skpbh = Hxzt.BW.CreateInstance(string.Empty).Skpbh;
                    AppConfigHelper.GetInstance().Skpbh = skpbh;                    
                }
                catch (Exception ex)
                {
                    logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException?.ToString());
                    SetStatus(ex.Message);
                }
                // Sets the default service path when the saved configuration has none.
                if (string.IsNullOrEmpty(ServicePath))
                    ServicePath = "/acceptFramework/UniAcceptService";
            }
        }


        public void InitlizeBillingstations()
        {
            // The list is cleared and refilled so the UI collection mirrors AppConfigHelper's
            // stations.
            BillstationSource.Clear();
            AppConfigHelper.GetInstance().Billingstations.ForEach(x => 
            {
                BillstationSource.Add(x);
            });
            var setting = AppConfigHelper.GetInstance().Setting;
            // The station whose code matches the saved BillstationCode is preferred, with the
            // first station as fallback; Setting must be non-null.
            SelectedBiStation = BillstationSource.FirstOrDefault(p => p.Stationcode == setting.BillstationCode);
            if (SelectedBiStation == null) SelectedBiStation = BillstationSource.FirstOrDefault();
            // With no stations at all, a dialog is shown and the domain and machine switch is
            // skipped.
            if (SelectedBiStation == null)
            {
                DialogHelper.ShowOK("未获取到开票点列表，请在税务云中检查组织配置", "提示");
                return;
            }
            // An empty machine list only warns; the switch still runs, and it then leaves
            // SelectedTaxmeches unchanged.
            if (SelectedBiStation.Taxmeches.Count==0)
            {
                DialogHelper.ShowOK("税控设备为空", "提示");
            }
            SwitchInfoByBillStation(SelectedBiStation);
            
        }

        private void handleWhenSkpklErrorOccured(string errMsg, string skpkl)
        {
            // Formats the message as "error(value)". For example, "failed" and "88" give
            // "failed(88)", which is shown in the status, written to the log and shown in a
            // dialog.
            string msg = string.Format("{0}({1})", errMsg, skpkl);
            SetStatus(msg);
            logger.Info(msg);
            DialogHelper.ShowOK(msg, "百望税控盘");
        }

        private bool BeginApplySettings()
        {
            bool isBranchConfig = false;
            // Verification-only stations are treated as branch configurations and skip the
            // software, validity and device checks.
            if (!BKP && BRZ) isBranchConfig = true;

            if (bPrint)
            {
                // When printing is on, both the normal and the special invoice printer must be
                // chosen before anything is checked or saved.
                if (SelectedPT == null || SelectedZP == null)
                {
                    DialogHelper.ShowOK("请同时选择普票打印机和专票打印机", "提示");
                    return false;
                }
            }

            var setting = GetInvoiceSetting();
            string skpbh = AppConfigHelper.GetInstance().Skpbh;
            // The device number is the one InitlizeUi read into AppConfigHelper, not a fresh read.
            setting.Skpbh = skpbh;
            if (isBranchConfig) //分支机构不需要认证机型
            {
                //应用了分支机构税号的账套对应的软件不会认证
                //将配置中的Nsrsbh更新为所选择的票点的Nsrsbh
                AppConfigHelper.GetInstance().Setting.Nsrsbh = SelectedBiStation.Nsrsbh;
                // For a branch, the existing Setting is saved with the station's tax number, and
                // then the new setting is saved again at the end.
                AppConfigHelper.GetInstance().SaveSettings(AppConfigHelper.GetInstance().Setting, false);
            }
            else  //主结构，认证机型好处多多，若没有认证则配置无意义
            {
                // The checks run in this order: a database in the folder, the setting's own
                // CheckValid message, then the device connection for the station's tax number. The
                // first failure shows its message and stops before saving.
                if (!CheckNsrsbhMatchesSoftDir(SelectedBiStation.Nsrsbh, SoftFolderPath))
                {
                    return false;
                }
                var result = setting.CheckValid();
                if (!string.IsNullOrEmpty(result))
                {
                    DialogHelper.ShowOK(result, "提示");
                    return false;
                }
                bool isConnect = GatherEinvoiceHelper.GetBConnection(SelectedBiStation.Nsrsbh);
                if (!isConnect)
                {
                    DialogHelper.ShowOK("插入的【税控盘】与所选择的【开票点】不匹配，请更换【税盘】或更改【开票点】", "提示");
                    return false;
                }                
            }
            return SaveInvoiceSettingSync(setting);
        }

        private void SaveInvoiceSettingAsync(InvoiceSetting setting)
        {
            Task.Factory.StartNew(() =>
            {
                AppConfigHelper.GetInstance().SaveSettings(setting);
            }
            ).ContinueWith((t) =>
            {
                // A faulted task also counts as completed, so the fault is checked first and
                // returns before the success status.
                if (t.IsFaulted)
                {
                    SetStatus("配置文件保存出现错误");
                    return;
                }
                if (t.IsCompleted)
                {
                    SetStatus("配置正确，已经保存");                    
                }
            });
        }
        private bool SaveInvoiceSettingSync(InvoiceSetting setting)
        {
            // Any save error is caught and logged at Info level, and false is returned, so
            // DoApplySettings reports a configuration error.
            try
            {
                AppConfigHelper.GetInstance().SaveSettings(setting);
                SetStatus("配置正确，已经保存");
                return true;
            }
            catch (Exception ex)
            {
                SetStatus("配置文件保存出现错误");
                logger.Info("配置文件保存出现错误:"+ex.Message+","+ex.StackTrace);
                return false;
            }
        }

        public override bool DoApplySettings()
        {
            SetStatus("正在检查配置项...");
            // The final status, "correct" or "error", replaces the status text set by the save.
            bool result = BeginApplySettings();
            if (result)
            {
                SetStatus("配置正确"); 
                return result;
            }
            else
            {                
                SetStatus("配置错误");
                return result;
            }
        }

        public override SkpDeviceType GetSkpDeviceType()
        {
            // Each call also sets the DeviceType display text.
            DeviceType = "税控盘";
            return SkpDeviceType.BW;
        }

        private void IndicateStoppedService()
        {
            SetStatus("服务已停止");            
            // Clears the busy and checked flags of main, stops and drops the HTTP return sender if
            // one exists, and re-enables the tax panel.
            this.main.IsBusyService = false;
            this.main.IsServiceChecked = false;           
            if (sendReturnByHttp != null)
            {
                sendReturnByHttp.Stop();
                sendReturnByHttp = null;
            }
            TaxInfoEnable = true;
        }
        /// <summary>
        /// 重启认证服务
        /// </summary>
        private void RestartTokenMonitor() {
            // This is the handler for the static RestartTokenMonitor event. Before the service
            // starts, the exception goes to whoever raised the event.
            if (_monitorService == null) {
                throw new Exception("认证服务尚未启动，请稍后重试");
            }
            _monitorService.tokenMonitor.Restart();
        }
        private void IndicateRunningService()
        {
            SetStatus("服务已启动");           
            this.main.IsServiceChecked = true;
            this.main.IsBusyService = true;
            var protocol=AppConfigHelper.GetInstance().Protocol;
            logger.Info("IndicateRunningService SendReturnMsgByHttp Protocol:"+ protocol);
            // The sender is created only for protocol "http", matched case-insensitively, and only
            // when none exists; IndicateStoppedService sets it back to null.
            if (!string.IsNullOrEmpty(protocol)&&"http".Equals(protocol.ToLower())&&sendReturnByHttp==null)
            {
                sendReturnByHttp = new SendReturnMsgByHttp();
                sendReturnByHttp.Do();
            }
        }


        /// <summary>
        /// 检查条件是否允许启动服务
        /// </summary>
        /// <returns></returns>
        private bool CheckBeforeStartService()
        {
            bool isBranchConfig = false;
            if (!BKP && BRZ) isBranchConfig = true;
            // Branch configurations skip both checks, so they can start without a detected device
            // or a saved Setting.
            if (!isBranchConfig) //分支机构不需要总开关
            {
                if (isUnknownDevice())
                {
                    SetStatus("无法检测到税控盘");
                    return false;
                }
                else if (AppConfigHelper.GetInstance().Setting == null)
                {
                    SetStatus("请检查税控配置");
                    return false;
                }
            }
            return true;
        }

        private void ResetUiWhenServiceChange(bool success)
        {
            // The tax panel is disabled while the service runs, and the busy and repair flags of
            // main follow the result.
            TaxInfoEnable = !success;
            this.main.IsBusyService = success;
            this.main.RepairEnable = success;
        }

        private void CheckLastPaperInioceStatus() {
            try
            {
                // Only when printing is enabled, the last recorded invoice is checked. If it is
                // not yet marked as opened, a warning with the current invoice code and number for
                // its type is shown.
                if (AppConfigHelper.GetInstance().Setting.PrintSetting.bPrint)
                {
                    var status = DataRepair.GetLastInoiceStatus();
                    if (status != null && !status.IsInoiceOpened)
                    {
                        var currentFpdmhm = GetCurFpInfoProcessor.GetCurrentFPDMHM(Convert.ToInt32(status.Fplx));
                        // When the current code or number is blank, no warning is shown and the
                        // status stays unmarked, so the check runs again at the next start.
                        if (string.IsNullOrEmpty(currentFpdmhm.InvTypeCode) || string.IsNullOrEmpty(currentFpdmhm.InvNum)) {
                            logger.Info("预览当前代码号码失败，未能弹出打印预警提示");
                            return;
                        }
                        UICaller.Invoke(() =>
                        {
                            var warning = new InviocePrintWarning(status.Fplx, currentFpdmhm);
                            warning.ShowDialog();
                        });
                        // The status is marked as opened and saved after the warning, so each
                        // recorded invoice gets the warning only once.
                        status.IsInoiceOpened = true;
                        DataRepair.SaveInvoiceStatus(status);
                    }
                }
            }
            catch (Exception ex)
            {                
                // Errors are only logged, so a failure here never stops the service from starting.
                logger.Error("CheckLastPaperInioceStatus Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
            }
        }

        private void DoStartService()
        {
            //检测环境
            if (!CheckBeforeStartService())
            {
                // A failed check clears the running flags and sets the stopped state without
                // touching any service.
                ResetUiWhenServiceChange(false);
                IndicateStoppedService();
                return;
            }
            //检测最后是否一张发票没有打印类型打印窗
            CheckLastPaperInioceStatus();
            //增加日志上下文
            AppendLogContext();
            //重置服务
            _MQService = ResetMQService();
            _IMService = ResetIMService();
            _monitorService = ResetMonitorService();
            // A null MQ or monitor service stops the start. The IM service is not part of this
            // check.
            if (_MQService == null || _monitorService == null)
            {                
                IndicateStoppedService();
                return;
            }
            //正式启动服务
            bool isRunning = _MQService.Start();
            //根据企业端类型选择是否开启IM服务
            
            if (PrivateApi.IsRealTimeClient() && AppConfigHelper.GetInstance().Setting.bRZ)
            {
                _IMService.Start();
                _IMService.OnServiceReady += _IMService_OnServiceReady;
            }
            ResetUiWhenServiceChange(isRunning);
            main.RepairEnable = isRunning ;
            if (!isRunning)
            {
                // The first MQ error message is shown when there is one; otherwise a generic
                // connection message is shown.
                if (_MQService.ErrorMsg != null && _MQService.ErrorMsg.Count > 0)
                {
                    DialogHelper.ShowOK("启动服务失败，" + _MQService.ErrorMsg[0], "提示");
                }
                else
                {
                    DialogHelper.ShowOK("无法启动服务，请检测mq服务器是否可连接", "提示");
                }                
                IndicateStoppedService();
                return;
            }
            // The repair handler is attached before the monitor starts, so the monitor's first
            // Repair change is handled.
            _monitorService.repairMonitor.PropertyChanged += OnTimerDataRepair;
            logger.Info("开始开启服务");
            _monitorService.Start();
            //若为主结构，进一步检测是否初始化设备                   
            bool isBranchConfig = false;
            if (!BKP && BRZ) isBranchConfig = true;
            // Only main configurations initialise the device after the services are up.
            if (!isBranchConfig)
            {
                InitIfBwDevice();
            }
            
        }
        /// <summary>
        /// 百望设备需要在启动服务的时候初始化
        /// </summary>
        private void InitIfBwDevice()
        {
            logger.Info("初始化百望设备BwDevice");
            try
            {
                // The device gets the settings from CreateSetting before its upload starts. A
                // failure is logged and rethrown to the caller, such as DoStartService or
                // InitDevice.
                ServiceDataContext.TaxDevice.InitSetting(CreateSetting());
                ServiceDataContext.TaxDevice.StartUpload();
                logger.Info("初始化百望设备BwDevice结束");
            }
            catch (Exception ex)
            {
                logger.Error("初始化百望设备BwDevice出现异常");
                logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                throw ex;               
            }
           
        }

        private void OnTimerDataRepair(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Repair" property triggers a repair; other property changes from the
            // monitor are ignored.
            if (e.PropertyName == "Repair")
            {
                logger.Info("定时数据修复");
                DataRepair.DoRepair();
            }
        }


        private void IsZDYT() {
            var machs = new List<Taxmech>();
            var stationTaxmeches = SelectedBiStation.Taxmeches;
            // A null machine list is treated as empty.
            if (stationTaxmeches != null) machs.AddRange(stationTaxmeches);

            // With isZalvolia set, BRZ is true exactly when some machine has Authentication "1".
            // OnKPOrRzInfoModify below applies the same rule again.
            if (isZalvolia)
            {
                var mech = machs?.Find(p => !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase));
                BRZ = mech != null ? true : false;
            }
            OnKPOrRzInfoModify(SelectedBiStation);
        }
     
        private void OnKPOrRzInfoModify(Billingstation billingstation) {

            // IsInvoice is compared after ToUpper, so "y" and "Y" both enable invoicing, and null
            // or empty disables it.
            if (!string.IsNullOrEmpty(billingstation.IsInvoice) && billingstation.IsInvoice.ToUpper() == "Y")
            {
                BKP = true;//可开票
            }
            else
            {
                BKP = false;
            }

            // When isZalvolia is set, the station's IsVatCheck flag is ignored, and verification is
            // allowed only if one of its machines has Authentication "1".
            if (!isZalvolia)
            {
                if (!string.IsNullOrEmpty(billingstation.IsVatCheck) && billingstation.IsVatCheck.ToUpper() == "Y")
                {
                    BRZ = true;//可认证
                }
                else
                {
                    BRZ = false;
                }
            }
            else
            {             
                var mech = GetSelectedAuthTaxmech();
                BRZ = mech != null ? true : false;
            }            

            // The two flags choose one of four layouts. For example, IsInvoice "y" with IsVatCheck
            // "N" and isZalvolia unset gives BKP true and BRZ false, which shows the folder,
            // print, station, operator and BZDYT groups. In the last case CzyVis is left as it
            // was.
            if (BKP && !BRZ)
            {
                // 开票 
                BZDYTVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;
                SoftFolderVis = Visibility.Visible;
                PrintGroupVis = Visibility.Visible;
                CzyVis = Visibility.Visible;//认证机型操作员是可见的
                TaxStationVis = Visibility.Visible;
            }
            else if (BKP && BRZ)
            {
                // 认证及开票  
                BZDYTVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;                
                SoftFolderVis = Visibility.Visible;
                BZDYTVis = Visibility.Visible;
                CzyVis = Visibility.Visible;//认证机型操作员是可见的  
                TaxStationVis = Visibility.Visible;
                PrintGroupVis = Visibility.Visible;
            }
            else if (!BKP && BRZ)
            {
                // 认证 
                CzyVis = Visibility.Collapsed;
                TaxStationVis = Visibility.Collapsed;
                BZDYTVis = Visibility.Collapsed;
                PrintGroupVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;
            }
            else
            {
                // 什么都没有（非正常情况 1.没有启动税控服务器   2.软件加密狗快要到期） 认证才是必须有的if儿
                BZDYTVis = Visibility.Collapsed;
                TaxStationVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;
                PrintGroupVis = Visibility.Collapsed;

            }

            // Sets the default service path after each flag change when none is set.
            if (string.IsNullOrEmpty(ServicePath)) ServicePath = "/acceptFramework/UniAcceptService";
        }

    /// <summary>
    /// 为开发认证的账套搜索认证税号
    /// </summary>
    /// <returns></returns>
        private Taxmech GetSelectedAuthTaxmech() {

            var machs = new List<Taxmech>();
            if (SelectedBiStation.Taxmeches != null)
            {
                foreach (var m in SelectedBiStation.Taxmeches)
                {
                    machs.Add(m);
                }

            }
            return machs?.Find(p => !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public override void StopService()
        {
            // The base stop and the stopping UI run synchronously; the device and service shutdown
            // runs on a background task.
            base.StopService();
            IndicateStopService();
            Task.Factory.StartNew(() =>
            {
                DoStopService();
            })
            .ContinueWith((task) => {
                // Hooks and the stopped UI run only when the shutdown does not fault. On a fault
                // neither runs, and the exception stays on the task.
                if (!task.IsFaulted)
                {
                    //  Apply the settings item after being stopped.
                    compositeHooks.OnServiceStoped(LifeCycleArgs.Empty);
                    IndicateStoppedService();
                }

            });

        }
        /// <summary>
        /// 停止服务
        /// </summary>

        private void DoStopService()
        {
            logger.Info("停止服务");
            // The upload is stopped first. If it throws, the machine statuses and ServiceEnd are
            // skipped and the task faults.
            UnInitBwDevice();
            foreach (Taxmech tech in SelectedTaxmeches)
            {
                // Every machine in SelectedTaxmeches is reported as UNCONNECTED by its Mechcode.
                PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED, tech.Mechcode);
            }
            ServiceEnd();
            main.RepairEnable = false;
        }

        private void ServiceEnd()
        {
            // Each service is stopped only if it exists, so this works after a partial start. The
            // IM ready handler is detached last.
            if (_MQService != null)
            {
                _MQService.Stop();
            }
            _monitorService?.Stop();
            _IMService?.Stop();
            _OutPutIMService?.Stop();
            _fileListenerService?.Stop();
            if (_IMService != null) _IMService.OnServiceReady -= _IMService_OnServiceReady;
        }

        private void UnInitBwDevice()
        {
            // Runs only for the BW device type, so after a failed stop sets it to UNKNOW, later
            // calls return at once.
            if (deviceType != SkpDeviceType.BW) return;

            try
            {
                ServiceDataContext.TaxDevice.StopUpload();
            }
            catch (Exception exception)
            {
                deviceType = SkpDeviceType.UNKNOW;

                var dataEntries = exception.Data;
                foreach (DictionaryEntry dataEntry in dataEntries)
                {
                    // Any exception data entry keyed "BusinessMsg" is shown as the status text
                    // before the exception is rethrown.
                    if (dataEntry.Key.ToString() == "BusinessMsg")
                    {
                        SetStatus(dataEntry.Value.ToString());
                    }
                }
                throw exception;
            }
        }
        private static object _lock = new object();

        public override void ProcessWhenClosed()
        {
        }
    }
}
