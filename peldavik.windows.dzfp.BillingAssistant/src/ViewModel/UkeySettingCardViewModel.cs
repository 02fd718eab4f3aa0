/*
 * View model for the USB-key tax device settings card. It lets the user pick a billing station and
 * a tax software folder, checks that folder against the station's taxpayer ID, saves the settings
 * and stops the tax service. When the station selection changes, IsZDYT and OnKPOrRzInfoModify
 * first derive the BKP (billing) and BRZ (authentication) flags and the section visibilities.
 * ChangeBillStationName then reloads the folder and rechecks it on a background task. The same two
 * flags decide whether apply and service-start checks take the short authentication-only path or
 * the full folder and device checks. Each background check shows the busy indicator and freezes
 * the tax info panel, and its continuation undoes both.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using peldavik.windows.dzfp.Business;
using peldavik.windows.dzfp.Business.TaxCardService;
using peldavik.windows.dzfp.BillingAssistant.Concorrent;
using peldavik.windows.dzfp.BillingAssistant.Infrasturcture;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Logs;
using peldavik.windows.dzfp.Common.utils;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract;
using peldavik.windows.dzfp.Monitor;
using peldavik.windows.dzfp.Monitor.monitor;
using peldavik.windows.dzfp.Monitor.service;
using peldavik.windows.dzfp.Net;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.TaxDevice;
using System.Windows.Controls;
using System.IO;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Contract.Funcs;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Diagnostics;
using System.Windows.Threading;
using System.Security.Cryptography;
namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// Settings card for the Ukey device type. Most state it touches (BKP, BRZ, SelectedBiStation,
    /// SoftFolderPath, main) is referenced here but not declared in this class.
    /// </summary>
    public class UkeySettingCardViewModel : CardSettingBase
    {
        private UsbDetector usbDetector;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private const bool FAIL_TO_APPLY = false;
        private const bool SUCCESS_TO_APPLY = true;
        private static object _lock = new object();
        /// <summary>
        /// Each read builds a new command, and its parameter is ignored in favour of
        /// SelectedBiStation. The order matters: IsZDYT recomputes BRZ and calls OnKPOrRzInfoModify
        /// itself, the second OnKPOrRzInfoModify call repeats that, and ChangeBillStationName then
        /// reads the resulting BKP/BRZ. A null SelectedBiStation throws in IsZDYT.
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<object>((obj) =>
                {
                IsZDYT();
                OnKPOrRzInfoModify(SelectedBiStation);
                ChangeBillStationName(SelectedBiStation);
                });
            }
        }
        /// <summary>
        /// 指定打印通道
        /// </summary>
        public ICommand BZDYTCommand
        {
            get
            {
                return new RelayCommand<object>((obj) =>
                {
                });
            }
        }
        /// <summary>
        /// Opens a folder picker seeded with the current path. It does nothing when the picker is
        /// cancelled (null) or the same path is chosen. It rejects folders whose type resolves to
        /// NONE, and otherwise validates the folder in the background.
        /// </summary>
        public ICommand SoftFolderCommand
        {
            get
            {
                return new RelayCommand<object>((obj) =>
               {
                   var path = GetFolderPath(SoftFolderPath);
                   if (string.IsNullOrWhiteSpace(path)) { return; }
                   // string.Equals is ordinal and case-sensitive, so "C:\Tax" and "c:\tax" count
                   // as different and are revalidated.
                   if (!string.IsNullOrWhiteSpace(SoftFolderPath) && SoftFolderPath.Equals(path)) { return; }

                   if (AppConfigHelper.GetInstance().SoftFolderType(path) == equipmentType.NONE)
                   {
                       logger.Info("foldertype null");
                       DialogHelper.ShowOK("税控软件目录不合法", "提示");
                       return;
                   }
                   // SoftFolderPath is not assigned here; StartFetchTaskAsync commits it only
                   // after the check returns true.
                   StartFetchTaskAsync(SelectedBiStation.Nsrsbh, path);
               });
            }
        }

        /// <summary>
        /// Runs FetchBasicInfoIfMatched on the thread pool with message boxes enabled. The
        /// continuation runs whether the task succeeds or faults, so the busy indicator and panel
        /// freeze set here are always undone.
        /// </summary>
        private void StartFetchTaskAsync(string nsrsbh, string folderPath)
        {
            BusyProgressVis = Visibility.Visible;
            FreezeTaxInfoPanel();
            Task.Factory.StartNew(() => FetchBasicInfoIfMatched(nsrsbh, folderPath, true, true))
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // t.Exception is an AggregateException; the status shows the message of
                        // its first inner exception, while the log records the aggregate itself.
                        var msg = t.Exception.InnerException.Message;
                        var ex = t.Exception;
                        logger.Error(String.Format("StartFetchTaskAsync ex :{0},stack:{1},inner ex:{2}", ex.Message, ex.StackTrace, ex.InnerException));
                        SetStatus(string.Format("无法从税控软件目录中获取信息:{0}", msg));
                    }
                    else if (!t.IsCanceled && t.Result)
                    {
                        SoftFolderPath = folderPath;
                    }
                    BusyProgressVis = Visibility.Collapsed;
                    UnFreezeTaxInfoPanel();
                });
        }

        /// <summary>
        /// Major version 5 covers the Windows XP generation. The Windows API Code Pack folder
        /// picker needs Vista or later, so such systems fall back to the WinForms browser.
        /// </summary>
        private bool IsOSXp()
        {
            var osVersion = Environment.OSVersion;
            var versionMajor = osVersion.Version.Major;
            return versionMajor == 5;
        }

        /// <summary>
        /// Returns the chosen folder, or null on cancel. A non-null path seeds the dialog's
        /// starting folder in both branches.
        /// </summary>
        private String GetFolderPath(String path)
        {

            if (IsOSXp())
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new FolderBrowserDialog();
                if (path != null)
                {
                    dialog.SelectedPath = path;
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
                return null;
            }
            else
            {
                CommonOpenFileDialog folderDialog = new CommonOpenFileDialog();
                folderDialog.IsFolderPicker = true;
                folderDialog.Multiselect = false;
                folderDialog.EnsurePathExists = true;
                folderDialog.EnsureFileExists = true;
                folderDialog.ShowPlacesList = true;
                if (path != null)
                {
                    folderDialog.InitialDirectory = path;
                    folderDialog.DefaultDirectory = path;
                }
                if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // In folder-picker mode, FileName holds the selected folder path.
                    return folderDialog.FileName;
                }
                return null;
            }
        }

        /// <summary>
        /// Tags the log context with the station's taxpayer ID and name first, so everything logged
        /// afterwards carries them.
        /// </summary>
        private void ChangeBillStationName(Billingstation selectItem)
        {
            LogContext.Instance.Holder.TaxNSRSBH = selectItem.Nsrsbh;
            LogContext.Instance.Holder.TaxBillStationName = selectItem.Name;
            try
            {
                SwitchInfoByBillStation(selectItem);
                // In billing mode or without authentication, the folder comes from the tax device.
                // In authentication-only mode it keeps its current value.
                if (BKP || !BRZ)
                {
                    SoftFolderPath = ServiceDataContext.TaxDevice.TaxSoftFolder;
                }
                // Only the empty string skips the recheck. A null or blank path still proceeds and
                // is then rejected by CheckNsrsbhMatchesSoftDir with a configuration-error status.
                if (SoftFolderPath != "")
                {
                    if (BKP || !BRZ)
                    {
                        BusyProgressVis = Visibility.Visible;
                    }
                    var invoiceSetting = AppConfigHelper.GetInstance().Setting;
                    invoiceSetting.SoftFolder = SoftFolderPath;
                    // If the saved configuration belongs to this same taxpayer, its values are
                    // pushed into the UI before the recheck. In both branches the folder is
                    // rechecked on a background task, with the overwrite flag passed as false or
                    // true.
                    if (!string.IsNullOrWhiteSpace(invoiceSetting.Nsrsbh) && invoiceSetting.Nsrsbh.Equals(selectItem.Nsrsbh))
                    {
                        UpdateUIByConfig(invoiceSetting);
                        StartFetchAndClearPathTaskAsync(SelectedBiStation.Nsrsbh, SoftFolderPath, false);
                    }
                    else
                    {
                        StartFetchAndClearPathTaskAsync(SelectedBiStation.Nsrsbh, SoftFolderPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the new selection stays in effect.
                logger.Error("ChangeBillStationName Exception:" + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ordered checks that stop at the first failure. A blank taxpayer ID returns false
        /// silently, and a missing folder sets a status only. A folder with no DB file for the ID,
        /// or one failing IsProperBwSkbbh, sets a status and optionally a dialog. The method runs
        /// on worker threads, hence the dispatcher-posted dialogs.
        /// </summary>
        private bool CheckNsrsbhMatchesSoftDir(string nsrsbh, string softwareDir, bool showMsgBox = true)
        {
            string localizedMessage = FindString("NotMatched_SoftwareWithNsrsbh");
            if (string.IsNullOrWhiteSpace(nsrsbh))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(softwareDir) || !Directory.Exists(softwareDir))
            {
                SetStatus("Ukey税控软件安装目录配置错误");
                return false;
            }
            if (ServiceDataContext.TaxDeviceService.FindDBFile(softwareDir, nsrsbh) == "")
            {
                if (showMsgBox)
                {
                    // BeginInvoke posts the dialog and returns immediately, so false is returned
                    // before the user closes it.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DialogHelper.ShowOK(localizedMessage, "提示");
                    }));
                }
                SetStatus(localizedMessage);
                return false;
            }
            if (!IsProperBwSkbbh(softwareDir, nsrsbh))
            {
                var msg = FindString("NotMatched_WithSkpbh");
                if (showMsgBox)
                {
                    // Like the dialog above, this one is posted to the UI dispatcher.
                    MessageBoxShowInUIThread(msg);
                }
                SetStatus(msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hxzt.Ukey.CreateInstance is called for the folder first and its result is ignored. The
        /// method then returns true when DBHelper finds any DB file there; unlike the earlier
        /// check, the taxpayer ID is not used.
        /// </summary>
        private bool IsProperBwSkbbh(string softwareFolder, string nsrsbh)
        {
            Hxzt.Ukey.CreateInstance(softwareFolder);
            return !string.IsNullOrWhiteSpace(DBHelper.FindDBFile(softwareFolder));
        }

        /// <summary>
        /// Posts the dialog to the application dispatcher, so it can be called from worker threads;
        /// it does not wait for the dialog to close.
        /// </summary>
        private void MessageBoxShowInUIThread(string message)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DialogHelper.ShowOK(message, "提示");
            }));
        }

        /// <summary>
        /// Compares the device number held by AppConfigHelper with the one saved in Setting. A
        /// blank current number returns false, and the comparison is ordinal and case-sensitive.
        /// </summary>
        private bool CurrentDeviceIsInSetting()
        {
            var settingSkpbh = AppConfigHelper.GetInstance().Setting.Skpbh;
            var currentSkpbh = AppConfigHelper.GetInstance().Skpbh;
            if (string.IsNullOrWhiteSpace(currentSkpbh))
            {
                return false;
            }
            return currentSkpbh.Equals(settingSkpbh);
        }

        /// <summary>
        /// Performs only the two checks: the folder matches the taxpayer ID, then a device is
        /// detected. The device-missing dialog appears even when showErrMsgBox is false.
        /// </summary>
        private bool FetchBasicInfoIfMatched(string nsrsbh, string softwareDir, bool overwriteUISetting, bool showErrMsgBox = true)
        {
            if (!CheckNsrsbhMatchesSoftDir(nsrsbh, softwareDir, showErrMsgBox))
            {
                return false;
            }
            if (isUnknownDevice())
            {
                MessageBoxShowInUIThread("无法检测到税控盘。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same busy, freeze and background flow as StartFetchTaskAsync, but success never writes
        /// SoftFolderPath. A false result adds nothing beyond the status the checks already set.
        /// </summary>
        private void StartFetchAndClearPathTaskAsync(string nsrsbh, string softfolder, bool overwriteUI)
        {
            BusyProgressVis = Visibility.Visible;
            FreezeTaxInfoPanel();
            Task.Factory.StartNew(() => FetchBasicInfoIfMatched(nsrsbh, softfolder, overwriteUI, true))
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var msg = t.Exception.InnerException.Message;
                        // Unlike StartFetchTaskAsync, this logs the unwrapped inner exception
                        // rather than the aggregate.
                        var ex = t.Exception.InnerException;
                        logger.Error("FetchBasicInfoIfMatched Message: " + ex.Message + Environment.NewLine +
                              "StackTrace: " + ex.StackTrace + Environment.NewLine +
                              "InnerException: " + ex.InnerException);
                        SetStatus(string.Format("无法从税控软件目录中获取信息:{0}", msg));
                    }
                    BusyProgressVis = Visibility.Collapsed;
                    UnFreezeTaxInfoPanel();
                });
        }

        private void UnFreezeTaxInfoPanel()
        {
            TaxInfoEnable = true;
        }

        /// <summary>
        /// Any exception during setup shows its message and ends the process with exit code 0. The
        /// card therefore never exists half-initialised.
        /// </summary>
        public UkeySettingCardViewModel()
        {
            try
            {
                InitInvoiceSetting();
                // Subscribes to a static event, which keeps this instance reachable for as long as
                // the event source lives.
                NoticeEventClass.RestartTokenMonitor += RestartTokenMonitor;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message + "trace:" + ex.StackTrace);
                DialogHelper.Show(ex.Message ?? "");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Stations are loaded first because InitlizeUi dereferences SelectedBiStation; the tax
        /// info step then uses SwjgDm.
        /// </summary>
        public override void InitInvoiceSetting()
        {
            InitlizeBillingstations();
            InitlizeUi();
            InitlizeTaxInfo(SwjgDm);
        }

        /// <summary>
        /// Loads the saved configuration into the UI and derives the mode. In billing or
        /// non-authentication mode it also records the device number, validates the folder quietly,
        /// defaults ServicePath and fills SelectedTaxmeches.
        /// </summary>
        private void InitlizeUi()
        {
            var invoiceSetting = AppConfigHelper.GetInstance().Setting;
            if (invoiceSetting != null)
            {
                UpdateUIByConfig(invoiceSetting);
                OnKPOrRzInfoModify(SelectedBiStation);
            }

            AppConfigHelper.GetInstance().GetEnableSettings();

            if (BKP || !BRZ)
            {
                try
                {
                    string skpbh = ServiceDataContext.TaxDevice.TaxDeviceID;
                    // Stored on AppConfigHelper, where BeginApplySettings later copies it into the
                    // saved setting.
                    AppConfigHelper.GetInstance().Skpbh = skpbh;
                }
                catch (Exception ex)
                {
                    logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
                    SetStatus(ex.Message);
                }
                try
                {
                    // Passing false for showErrMsgBox limits folder or ID mismatches to a status
                    // message. A failure brings the tax info settings tab to the front instead.
                    if (!FetchBasicInfoIfMatched(SelectedBiStation.Nsrsbh, SoftFolderPath, false, false))
                    {
                        //软件目录，纳税人识别号，企业名称三种任一情况不一致/未填写软件目录,直接切到税控信息设置界面
                        main.BringTaxInfoSettingToFront();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
                    SetStatus(ex.Message);
                }

                if (string.IsNullOrEmpty(ServicePath))
                {
                    ServicePath = "/acceptFramework/UniAcceptService";
                }

                // Keeps the station's devices whose Mechcode appears in the saved
                // EquipmentCodeList.
                var selectedTaxmeches = SelectedBiStation.Taxmeches.Where(p =>
                invoiceSetting.EquipmentCodeList.Contains(p.Mechcode)).ToList();

                var taxmeches = SelectedBiStation.Taxmeches;

                if (!BZDYT)
                {
                    foreach (var item in selectedTaxmeches)
                    {
                        // Each item comes from this same station list, so the DisplayName test
                        // finds it at least once.
                        if (taxmeches.Where(x => x.DisplayName == item.DisplayName).Count() > 0)
                        {
                            SelectedTaxmeches.Add(item);
                        }
                    }
                }
                else
                {
                    // When BZDYT is set, every station device is selected and the flag is cleared
                    // afterwards.
                    foreach (var item in SelectedBiStation.Taxmeches)
                    {
                        SelectedTaxmeches.Add(item);
                    }
                    BZDYT = false;
                }

                // Fallback when nothing saved matches. For example, a saved list of [A] with
                // station devices [B, C] selects B and C.
                if (SelectedTaxmeches.Count == 0)
                {
                    foreach (var item in SelectedBiStation.Taxmeches)
                    {
                        SelectedTaxmeches.Add(item);
                    }
                }
            }
        }

        // 代码：041001802111 号码：00400382 - 24400382
        private string GetVolumeStr(FPVolumeInfo item)
        {
            // int.Parse drops leading zeros and throws FormatException on non-numeric text. For
            // example, Fphm "00000101" with Number 50 gives "号码：101 - 150".
            return string.Format("代码：{0} 号码：{1} - {2}", item.Fpdm, int.Parse(item.Fphm), int.Parse(item.Fphm) + item.Number - 1);
        }

        #region 税盘相关操作

        /// <summary>
        /// Builds "message(value)", for example "E01(abc)", and sends it to the status line, the
        /// log and a dialog.
        /// </summary>
        private void handleWhenSkpklErrorOccured(string errMsg, string skpkl)
        {
            var msg = string.Format("{0}({1})", errMsg, skpkl);
            SetStatus(msg);
            logger.Info(msg);
            DialogHelper.ShowOK(msg, "百望税控盘");
        }

        /// <summary>
        /// The authentication-only mode (!BKP &amp;&amp; BRZ) saves only the taxpayer ID into the
        /// current setting and skips the folder, validity and device checks. Every other mode must
        /// pass them in order, each showing a dialog and returning false on failure. Both paths end
        /// in SaveInvoiceSettingSync.
        /// </summary>
        private bool BeginApplySettings()
        {
            var isBranchConfig = false;

            if (!BKP && BRZ)
            {
                isBranchConfig = true;
            }

            // With printing enabled, both the normal and the special invoice printer must be
            // chosen.
            if (bPrint)
            {
                if (SelectedPT == null || SelectedZP == null)
                {
                    DialogHelper.ShowOK("请同时选择普票打印机和专票打印机", "提示");
                    return false;
                }
            }
            var invoiceSetting = GetInvoiceSetting();

            var skpbh = AppConfigHelper.GetInstance().Skpbh;
            invoiceSetting.Skpbh = skpbh;

            if (isBranchConfig)
            {
                AppConfigHelper.GetInstance().Setting.Nsrsbh = SelectedBiStation.Nsrsbh;
                AppConfigHelper.GetInstance().SaveSettings(AppConfigHelper.GetInstance().Setting, false);
            }
            else
            {

                if (SoftFolderPath == "")
                {
                    DialogHelper.ShowOK("税控软件目录未配置", "提示");
                    return false;
                }

                if (!CheckNsrsbhMatchesSoftDir(SelectedBiStation.Nsrsbh, SoftFolderPath, true)) { return false; }
                var checkMsg = invoiceSetting.CheckValid();
                if (!string.IsNullOrEmpty(checkMsg))
                {
                    DialogHelper.ShowOK(checkMsg, "提示");
                    return false;
                }

                //校验纳税人识别号
                CheckNsrsbh.GetZCM(string.Empty, SoftFolderPath, invoiceSetting);
                // Runs before the station connection check, so the device's folder is already
                // updated even when that check then fails.
                AbstractTaxDevice.GetTaxDevice().SetSoftFolder(SoftFolderPath);

                //开票点匹配性
                if (!GatherEinvoiceHelper.GetBConnection(SelectedBiStation.Nsrsbh))
                {
                    DialogHelper.ShowOK("插入的【税控盘】与所选择的【开票点】不匹配，请更换【税盘】或更改【开票点】", "提示");
                    return false;
                }
            }
            return SaveInvoiceSettingSync(invoiceSetting);

        }

        /// <summary>
        /// Saves on the thread pool and reports the outcome through the status line only.
        /// </summary>
        private void SaveInvoiceSettingAsync(InvoiceSetting setting)
        {
            Task.Factory.StartNew(() => { AppConfigHelper.GetInstance().SaveSettings(setting); })
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        SetStatus("配置文件保存出现错误");
                    }
                    else if (t.IsCompleted)
                    {
                        SetStatus("配置正确，已经保存");
                    }
                });
        }

        /// <summary>
        /// Entry point for applying the card. False results and exceptions both end in a 配置错误
        /// status, with the exception message appended when there is one.
        /// </summary>
        public override bool DoApplySettings()
        {
            try
            {
                this.SetStatus("正在检查配置项...");
                var ret = BeginApplySettings();
                if (!ret)
                {
                    this.SetStatus("配置错误");
                }
                return ret;
            }
            catch (Exception ex)
            {
                this.SetStatus("配置错误" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Besides returning Usb, it sets the DeviceType label to "Ukey" as a side effect.
        /// </summary>
        public override SkpDeviceType GetSkpDeviceType()
        {
            DeviceType = "Ukey";
            return SkpDeviceType.Usb;
        }
        #endregion

        /// <summary>
        /// Resets the main window flags to the stopped state. It stops and nulls sendReturnByHttp,
        /// so a repeated call skips that step, and it re-enables the tax info panel.
        /// </summary>
        private void IndicateStoppedService()
        {
            SetStatus("服务已停止");
            main.IsBusyService = false;
            main.IsServiceChecked = false;
            main.IsServiceEnable = true;
            if(sendReturnByHttp != null)
            {
                sendReturnByHttp.Stop();
                sendReturnByHttp = null;
            }
            TaxInfoEnable = true;
        }

        /// <summary>
        /// Handler for NoticeEventClass.RestartTokenMonitor. When the monitor service is not
        /// started, the exception goes back to whoever raised the event.
        /// </summary>
        private void RestartTokenMonitor()
        {
            if (_monitorService == null)
            {
                throw new Exception("认证服务尚未启动，请稍后重试");
            }
            _monitorService.tokenMonitor.Restart();
        }

        /// <summary>
        /// Authentication-only mode passes without checks. Otherwise it requires, in order: a
        /// detected device, a non-empty folder, a saved setting, a station matching
        /// BillstationCode, at least one matching device, a saved folder, and a DB file for the
        /// saved taxpayer ID.
        /// </summary>
        private bool CheckBeforeStartService()
        {
            var isBranchConfig = false;
            if (!BKP && BRZ)
            {
                isBranchConfig = true;
            }

            if (!isBranchConfig)
            {
                if (isUnknownDevice())
                {
                    SetStatus("无法检测到税控盘");
                    DialogHelper.ShowOK("无法检测到税控盘", "服务检查");
                    return false;
                }
                // SoftFolderPath is read through UICaller because this check may run off the UI
                // thread.
                if (UICaller.GetValueFromUI(() => SoftFolderPath) == "")
                {
                    return false;
                }

                var invoiceSetting = AppConfigHelper.GetInstance().Setting;
                if (invoiceSetting == null)
                {
                    DialogHelper.ShowOK("请检查税控配置", "提示");
                    return false;
                }

                var billingstation = AppConfigHelper.GetInstance().Billingstations.FirstOrDefault(p =>
                    p.Stationcode == invoiceSetting.BillstationCode);
                if (billingstation == null)
                {
                    DialogHelper.ShowOK("未找到当前配置的税控设备", "提示");
                    return false;
                }
                List<Taxmech> taxmechs = new List<Taxmech>();
                // For example, with an empty EquipmentCodeList and EquipmentCode "M1", only
                // devices whose Mechcode is "M1" count.
                if (invoiceSetting.EquipmentCodeList.Count > 0)
                {
                    taxmechs = billingstation.Taxmeches.Where(p =>
                        invoiceSetting.EquipmentCodeList.Contains(p.Mechcode)).ToList();
                }
                else
                {
                    taxmechs = billingstation.Taxmeches.Where(p =>
                        p.Mechcode == invoiceSetting.EquipmentCode).ToList();
                }
                if (taxmechs == null || taxmechs.Count == 0)
                {
                    DialogHelper.ShowOK("未找到匹配的税控设备", "提示");
                    return false;
                }

                if (invoiceSetting.SoftFolder == "")
                {
                    return false;
                }
                if (ServiceDataContext.TaxDeviceService.FindDBFile(invoiceSetting.SoftFolder, invoiceSetting.Nsrsbh) == "")
                {
                    // Clears the folder so the user has to pick it again; no dialog is shown.
                    SoftFolderPath = "";
                    return false;
                }

            }
            return true;
        }

        //退出的时候不能重置
        private void ResetUiWhenServiceChange(bool success)
        {
            // True locks the tax info panel and marks the service busy with repair enabled; false
            // reverses all three.
            TaxInfoEnable = !success;
            main.IsBusyService = success;
            main.RepairEnable = success;
        }
        /// <summary>
        /// Runs only when printing is enabled. If the last invoice status is not yet marked opened,
        /// it shows a modal warning with the current code and number, then marks and saves the
        /// status so the warning appears once. All errors are only logged.
        /// </summary>
        private void CheckLastPaperInioceStatus()
        {
            try
            {
                if (AppConfigHelper.GetInstance().Setting.PrintSetting.bPrint)
                {
                    var status = DataRepair.GetLastInoiceStatus();
                    if (status != null && !status.IsInoiceOpened)
                    {
                        CurrentFPDMHM currentFpdmhm = Business.GetCurFpInfo.GetCurFpInfoProcessor.GetCurrentFPDMHM(Convert.ToInt32(status.Fplx));

                        // Returns without marking the status, so the warning is tried again on the
                        // next call.
                        if (string.IsNullOrEmpty(currentFpdmhm.InvTypeCode) || string.IsNullOrEmpty(currentFpdmhm.InvNum))
                        {
                            logger.Info("预览当前代码号码失败，未能弹出打印预警提示");
                            return;
                        }
                        UICaller.Invoke(() =>
                    {
                        var warning = new InviocePrintWarning(status.Fplx, currentFpdmhm);
                        warning.ShowDialog();
                    });
                        status.IsInoiceOpened = true;
                        DataRepair.SaveInvoiceStatus(status);

                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("CheckLastPaperInioceStatus Message: " + ex.Message + Environment.NewLine +
                      "StackTrace: " + ex.StackTrace + Environment.NewLine +
                      "InnerException: " + ex.InnerException);
            }

        }

        /// <summary>
        /// Pushes the settings from CreateSetting to the device and starts uploading. Any failure
        /// sets a status, logs, switches the UI to the stopped state and returns false.
        /// </summary>
        public override bool InitDevice()
        {
            try
            {
                ServiceDataContext.TaxDevice.InitSetting(CreateSetting());
                ServiceDataContext.TaxDevice.StartUpload();
                return true;
            }
            catch (Exception ex)
            {
                SetStatus("税盘初始化失败:" + ex.Message);
                logger.Error("InitIfBwDevice:" + ex.Message + "," + ex.StackTrace);
                IndicateStoppedService();
                return false;
            }
        }

        /// <summary>
        /// Property-changed handler; only a change named "Repair" triggers a data repair, and it
        /// runs on the raising thread.
        /// </summary>
        void OnTimerDataRepair(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Repair")
            {
                logger.Info("定时数据修复");
                DataRepair.DoRepair();
            }
        }


        /// <summary>
        /// Copies the station's devices, tolerating a null list. In isZalvolia mode BRZ becomes
        /// true when any device has Authentication "1". The method then refreshes the mode and
        /// visibilities.
        /// </summary>
        private void IsZDYT()
        {
            var taxmeches = new List<Taxmech>();
            var stationTaxmeches = SelectedBiStation.Taxmeches;
            if (stationTaxmeches != null)
                taxmeches.AddRange(stationTaxmeches);
            //开票点开票方式选择为混合模式, bkpAndBRZ = true / 只开票， bkp = true , brz = false/ 只认证,bkp=false,brz=true
            if (isZalvolia)
            {
                var authTaxmech = taxmeches?.Find(p => !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase));
                BRZ = authTaxmech != null; //认证服务
            }

            OnKPOrRzInfoModify(SelectedBiStation);
        }
        /// <summary>
        /// A null station throws. BKP comes from IsInvoice equal to "Y", case-insensitive through
        /// ToUpper. BRZ comes from IsVatCheck, or in isZalvolia mode from the presence of an
        /// authentication device. For example, IsInvoice "y" and IsVatCheck null with isZalvolia
        /// false give billing-only, which shows every section.
        /// </summary>
        private void OnKPOrRzInfoModify(Billingstation billingstation)
        {
            if (billingstation == null)
            {
                throw new Exception("获取开票点列表出错，请尝试重新登录");
            }

            if (!string.IsNullOrEmpty(billingstation.IsInvoice) && (billingstation.IsInvoice.ToUpper() == "Y"))
                BKP = true;
            else
                BKP = false;

            if (!isZalvolia)
            {
                if (!string.IsNullOrEmpty(billingstation.IsVatCheck) && (billingstation.IsVatCheck.ToUpper() == "Y"))
                    BRZ = true;
                else
                    BRZ = false;
            }
            else
            {
                var authTaxmech = GetSelectedAuthTaxmech();
                BRZ = authTaxmech != null; //认证服务

            }


            if (BKP == true && BRZ == false)
            {
                //只开票
                BZDYTVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;
                SoftFolderVis = Visibility.Visible;
                PrintGroupVis = Visibility.Visible;
                CzyVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;




            }
            else if (BKP == true && BRZ == true)
            {
                //开票认证

                BZDYTVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;
                SoftFolderVis = Visibility.Visible;

                if (isZalvolia)
                {
                    BZDYTVis = Visibility.Visible;
                }
                CzyVis = Visibility.Visible;
                TaxStationVis = Visibility.Visible;
                PrintGroupVis = Visibility.Visible;



            }
            else if (BKP == false && BRZ == true)
            {
                //只设置认证
                CzyVis = Visibility.Collapsed;
                TaxStationVis = Visibility.Collapsed;
                BZDYTVis = Visibility.Collapsed;
                PrintGroupVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;




            }
            else
            {
                // With neither mode, CzyVis is not touched and keeps its previous value.
                BZDYTVis = Visibility.Collapsed;
                TaxStationVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;
                PrintGroupVis = Visibility.Collapsed;


            }

            // The same default as in InitlizeUi, applied whenever ServicePath is empty.
            if (string.IsNullOrEmpty(ServicePath))
            {
                ServicePath = "/acceptFramework/UniAcceptService";
            }

        }
        #region 切换开票点后修改ui



        /// <summary>
        /// Returns the first station device whose Authentication is "1", or null when there is none
        /// or the list is null.
        /// </summary>
        private Taxmech GetSelectedAuthTaxmech()
        {
            var taxmeches = new List<Taxmech>();
            var stationTaxmeches = SelectedBiStation.Taxmeches;
            if (stationTaxmeches != null)
                foreach (Taxmech taxmech in stationTaxmeches)
                {
                    taxmeches.Add(taxmech);
                }

            var authTaxmech = taxmeches?.Find(p => !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase));
            return authTaxmech;
        }
        #endregion

        /// <summary>
        /// Shows the stopping state and freezes the panel before the background stop begins.
        /// </summary>
        private void IndicateStopService()
        {
            SetStatus("正在停止服务...");
            main.IsBusyService = true;
            FreezeTaxInfoPanel();
        }

        public override void StopService()
        {
            // The base stop runs synchronously on the caller's thread, before any UI state
            // changes.
            base.StopService();
            IndicateStopService();
            // The stop work runs off the UI thread; the hooks and IndicateStoppedService run only
            // if it did not throw. A failed stop is logged and shows the service running again,
            // so that the user can stop it once more.
            Task.Factory.StartNew(() => { DoStopService(); }).ContinueWith(t =>
            {
                if (!t.IsFaulted)
                {
                    // Lifecycle hooks are notified before the UI switches to the stopped state.
                    compositeHooks.OnServiceStoped(LifeCycleArgs.Empty);
                    IndicateStoppedService();
                }
                else
                {
                    logger.Error("StopService:" + t.Exception.InnerException?.Message);
                    main.IsBusyService = false;
                    main.IsServiceChecked = true;
                }
            });
        }

        /// <summary>
        /// Order: release the device, report each selected device as UNCONNECTED, disconnect, then
        /// disable repair. An exception from UnInitBwDevice skips every later step.
        /// </summary>
        private void DoStopService()
        {
            logger.Info("停止服务");
            UnInitBwDevice();

            foreach (Taxmech item in SelectedTaxmeches)
            {
                PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED, item.Mechcode);
            }
            ServiceDisConnect();
            main.RepairEnable = false;
        }

        /// <summary>
        /// Acts only when deviceType is Bwdkl. On failure it resets deviceType to None, so a later
        /// stop skips StopUpload, and shows any "BusinessMsg" entries from the exception's Data as
        /// status. It then rethrows so StopService's continuation sees a fault.
        /// </summary>
        private void UnInitBwDevice()
        {
            if (deviceType != SkpDeviceType.Bwdkl)
            {
                return;
            }
            try
            {
                ServiceDataContext.TaxDevice.StopUpload();
            }
            catch (Exception ex)
            {
                deviceType = SkpDeviceType.None;
                foreach (DictionaryEntry kv in ex.Data)
                {
                    if (kv.Key.ToString() != "BusinessMsg")
                        continue;
                    SetStatus(kv.Value.ToString());
                }
                throw ex;
            }
        }

        public override void ProcessWhenClosed()
        {
        }
    }
}
