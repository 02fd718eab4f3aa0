/*
 * Backs a WPF settings card for an invoicing tool. It holds the bindable settings: billing
 * station, selected tax equipment, printers and margins, and the tax-bureau server address. It
 * also pages invoice records out of the local Db, and starts and stops the services that carry
 * invoicing commands. The constructor loads printers, version and invoice-type filters, registers
 * events and Messenger handlers, and starts a pool-thread loop that hands each MessageListener
 * message to a new MessageDispatchServer once the ServiceStatus gate is open. StartService runs
 * the subclass's DoApplySettings on a task, then DoStartService builds and starts the MQ or
 * socket, file-listener, IM and monitor services, records them in _services for
 * IndicateStoppedService to stop, and CompleteService opens the gate. Settings move between the UI
 * properties and the shared AppConfigHelper instance through GetInvoiceSetting, UpdateUIByConfig,
 * InitlizePrintSetting and CreateSetting.
 */
using com.peldavik.fp.BreakLib;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Hxzt;
using Microsoft.Win32;
using NLog;
using Org.BouncyCastle.Ocsp;
using RestSharp;
using Microsoft.WindowsAPICodePack.Shell;
using MahApps.Metro.Controls;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.BillingAssistant.Concorrent;
using peldavik.windows.dzfp.BillingAssistant.Core.Printer;
using peldavik.windows.dzfp.BillingAssistant.Helpers;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Business;
using peldavik.windows.dzfp.Business.GetCurFpInfo;
using peldavik.windows.dzfp.Business.IM;
using peldavik.windows.dzfp.Business.Receive;
using peldavik.windows.dzfp.Business.Service;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Logs;
using peldavik.windows.dzfp.Contract;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Monitor;
using peldavik.windows.dzfp.Monitor.monitor;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.MQ;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.Net.WebAPI;
using peldavik.windows.dzfp.TaxDevice;
using CommonServiceLocator;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// Subclasses supply the device-specific parts through the abstract members, while the start
    /// sequence and the settings round-trip live here. The base constructor calls GetSkpDeviceType,
    /// so an override runs before the subclass constructor body and can rely only on the subclass's
    /// field initializers.
    /// </summary>
    public abstract class CardSettingBase : ViewModelBase
    {
        /// <summary>
        /// Results of the start steps: DoApplySettings, DoStartService and the StartService
        /// continuations return these. Failure paths pass CHECK_FAILED to ResetUiWhenServiceChange
        /// as its success argument.
        /// </summary>
        public const bool CHECK_FAILED = false;
        public const bool CHECK_SUCCESS = true;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Service instances for the current run. DoStartService replaces each one through its
        /// Reset method on every start, so a reference kept from an earlier run points to the
        /// previous objects.
        /// </summary>
        public MonitorService _monitorService;
        public CompositeService _fileListenerService;
        public InstantMessageService _IMService;
        public IService _OutPutIMService;
        private UsbDetector usbDetector;
        public IService _MQService;


        public const string ModeVersion2 = "Version2";
        public const string ModeVersion1 = "Version1";

        public string invoiceMode = "Version2";

        protected BackgroundWorker BackgroudWorker { get; set; } = new BackgroundWorker();

        public abstract void ProcessWhenClosed();

        public CompositeHooks compositeHooks = new CompositeHooks();
        private static object _lock = new object();

        public abstract void InitInvoiceSetting();

        /// <summary>
        /// Runs on the worker task started by StartService, after IndicateStartService and
        /// SaveSelectedTaxmech. Returning true continues into DoStartService; returning false or
        /// throwing cancels the start and calls IndicateStoppedService.
        /// </summary>
        public abstract bool DoApplySettings();

        public abstract SkpDeviceType GetSkpDeviceType();

        /// <summary>
        /// Called by DoStartService unless the station has BRZ without BKP; a false result ends the
        /// start with CHECK_FAILED.
        /// </summary>
        public abstract bool InitDevice();


        private const bool SUCCESS_TO_APPLY = true;
        /// <summary>
        /// Evaluated once per instance at construction. When true, BRZ comes from whether a
        /// selected Taxmech has Authentication "1"; when false, from the station's IsVatCheck flag
        /// (see OnKPOrRzInfoModify).
        /// </summary>
        public bool isZalvolia = IsZalvoliaHelper.IsYB();
        public SkpDeviceType deviceType = SkpDeviceType.UNKNOW_SKP;
        /// <summary>
        /// Resolved from the ServiceLocator during field initialization, so HomeViewModel must
        /// already be registered when any subclass is created. The start and stop methods drive its
        /// IsBusyService, IsServiceEnable, IsServiceChecked and RepairEnable flags.
        /// </summary>
        public HomeViewModel main = ServiceLocator.Current.GetInstance<HomeViewModel>();

        /// <summary>
        /// Created by RegisterEvent and subscribed to NoticeEventClass.ConsumerReceived, so
        /// consumed messages reach its Consumer_Received handler.
        /// </summary>
        public ReceiveMsgFactory _rmf;

        public ICommand SelectionChangedCommand;

        public ChartViewModel chartViewModel { get; set; }

        /// <summary>
        /// Per-equipment RabbitMqService instances built by ResetMQService for the current run;
        /// CompleteService starts receiving on each one.
        /// </summary>
        public IList<RabbitMqService> mqinitServices = new List<RabbitMqService>();
        /// <summary>
        /// Resets MessageListener.ServiceStatus so the ProcessMessage loop blocks at its next
        /// WaitOne; a message already taken is still dispatched. It does not stop the services in
        /// _services, which IndicateStoppedService does. Overrides should call the base so the gate
        /// is closed.
        /// </summary>
        public virtual void StopService()
        {
            MessageListener.ServiceStatus.Reset();
        }

        public Visibility BusyProgressVis
        {
            get { return _BusyProgressVis; }
            set
            {
                _BusyProgressVis = value;
                RaisePropertyChanged(() => BusyProgressVis);
            }
        }



        public string TaxNsrsbh
        {
            get { return _TaxNsrsbh; }
            set
            {
                _TaxNsrsbh = value;
                RaisePropertyChanged(() => TaxNsrsbh);
            }
        }
        private string _TaxNsrsbh;


        public bool TaxInfoEnable
        {
            get { return _TaxInfoEnable; }
            set
            {
                _TaxInfoEnable = value;
                RaisePropertyChanged(() => TaxInfoEnable);
            }
        }
        private bool _TaxInfoEnable = true;



        /// <summary>
        /// Unlike most setters here, this one returns early when the value is unchanged, so a
        /// repeated assignment raises no PropertyChanged.
        /// </summary>
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                if (_deviceType == value)
                {
                    return;
                }
                _deviceType = value;
                RaisePropertyChanged(() => DeviceType);
            }
        }

        public string Version
        {
            get { return _Version; }
            set
            {
                _Version = value;
                RaisePropertyChanged(() => Version);
            }
        }
        private string _deviceType;
        private string _Version;

        //是否正在加载
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private bool _IsLoading = false;

        /// <summary>
        /// The expression-bodied getter creates a new RelayCommand on each read. The work runs on a
        /// task: the tax device is configured through CreateSetting, stock volumes with RemainNums
        /// above zero are kept and ordered by FPLX, and FPStocks is refilled through the dispatcher
        /// because a bound ObservableCollection must be changed on the UI thread. Example: volumes
        /// with RemainNums 0, 12 and 3 leave two rows.
        /// </summary>
        public ICommand RefreshStocks => new RelayCommand(() =>
        {
            Task.Factory.StartNew(() =>
            {
                IsLoading = true;
                AbstractTaxDevice taxDevice = AbstractTaxDevice.GetTaxDevice();
                taxDevice.InitSetting(CreateSetting());
                List<InvVolumeApp> list = taxDevice.GetFpStock();
                list = list.Where(u => u.RemainNums > 0).OrderBy(u => u.FPLX).ToList();
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FPStocks.Clear();
                    foreach (var item in list)
                    {
                        FPStocks.Add(item);
                    }
                }));
                IsLoading = false;
            });
        });
        /// <summary>
        /// Steps run in a fixed order inside one try. InitPrinter fills PrinterSource before
        /// anything can pick a default printer, and InitSource builds the invoice-type list before
        /// its first data refresh. Any exception is logged and the remaining steps are skipped,
        /// including GetSkpDeviceType, InitAuthInfo and the start of the message loop.
        /// </summary>
        public CardSettingBase()
        {
            try
            {
                // These hooks later receive OnSwitchBillStation from SwitchInfoByBillStation and
                // OnServiceWorking from CompleteService.
                compositeHooks.Append(new StatusReportHook(), new SharedContextHook());
                InitPrinter();
                InitVersion();
                InitSource();
                RegisterEvent();
                // deviceType decides which software-version lookup AppendLogContext uses when a
                // service starts.
                deviceType = GetSkpDeviceType(); // 设置设备类型
                InitAuthInfo(); //开票联系人认证信息初始化
                // The status notice appears only when NetHelper.ShowNameAuth returns true.
                if (NetHelper.ShowNameAuth())
                {
                    SetStatus("从2023年9月22号起需完成实名认证,否则将限制未实名认证用户的登录权限。");
                }
                // ProcessMessage is static and queues a new loop on each call, so every
                // constructed instance adds another consumer of the same MessageListener queue.
                ProcessMessage();
            }
            catch (Exception ex)
            {
                logger.Error("CardSettingBase：" + ex.Message + "," + ex.StackTrace);
            }
        }


        /// <summary>
        /// Consumer loop that runs for the life of the process on a pool thread. Each pass waits
        /// for the ServiceStatus gate, takes one message, splits it into a command and its ack
        /// sender with GetRequestAndAck, and hands both to a fresh MessageDispatchServer, so no
        /// dispatcher state carries over between commands. Each loop handles one message at a time.
        /// </summary>
        public static void ProcessMessage()
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                while (true)
                {
                    // Blocks while the service is stopped; CompleteService opens this gate and
                    // StopService closes it again.
                    MessageListener.ServiceStatus.WaitOne();
                    logger.Info(string.Format("队列缓存消息数：{0}", MessageListener.message.Count));
                    // The count logged just above is read before this take, so it includes the
                    // message about to be removed.
                    object[] message = MessageListener.message.Take();
                    logger.Info(string.Format("取消息,threaid：{0}", Thread.CurrentThread.ManagedThreadId));
                    string command = string.Empty;
                    IAck ackSender = null;
                    MessageListener.GetRequestAndAck(message, out command, out ackSender);
                    MessageDispatchServer messageDispatchServer = new MessageDispatchServer();
                    messageDispatchServer.Client_OnCommandReceived(command, ackSender);
                }
            });
        }



        /// <summary>
        /// Resolves the tax-bureau upload and OFD addresses for the current taxpayer. The area name
        /// comes from swjgdm or, when that gives nothing, from the device's Nsrsbh. GetTaxAddress
        /// then looks that name up in the device's upload-address file and in BSWJURL.ini, and the
        /// results go into the shared AppConfigHelper instance.
        /// </summary>
        public void InitlizeTaxInfo(string swjgdm)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + @"config\config.txt";
            // config.txt is parsed into a key/value map by GetMapFile; a missing or malformed file
            // yields an empty or partial map.
            AppConfigHelper.GetInstance().ConfigFile = GetMapFile(filePath);

            // UpLoadTaxAddressConfig is a path relative to the application base directory.
            string UploadFilePath = AbstractTaxDevice.GetTaxDevice().UpLoadTaxAddressConfig;
            filePath = AppDomain.CurrentDomain.BaseDirectory + UploadFilePath;
            string TaxAreaName = AreaUtils.GetAreaNameBySWJGDM(swjgdm);
            string nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
            if (string.IsNullOrEmpty(TaxAreaName))
            {
                TaxAreaName = AreaUtils.getAreaNameByNsrsbh(nsrsbh);
            }
            var taxAddrInfo = GetTaxAddress(filePath, TaxAreaName);
            // The same file is parsed a second time here so CreateSetting can later index
            // DicDomains by SelectedAQJR.
            var domain = GetMapFile(filePath);
            AppConfigHelper.GetInstance().DicDomains = domain;
            SelectedAQJR = TaxAreaName;
            logger.Info(TaxAreaName + "获取到的服务器上传地址为" + taxAddrInfo.Address);
            AppConfigHelper.GetInstance().Domain = taxAddrInfo.Address;
            AppConfigHelper.GetInstance().Port = taxAddrInfo.Port;
            filePath = AppDomain.CurrentDomain.BaseDirectory + "BSWJURL.ini";
            // GetTaxAddress replaces AQJR on every call, so after this second call AQJR holds the
            // area names from BSWJURL.ini.
            var taxOfdInfo = GetTaxAddress(filePath, TaxAreaName);
            AppConfigHelper.GetInstance().OFDUrlAddress = taxOfdInfo.Address;
            AppConfigHelper.GetInstance().OFDUrlPort = taxOfdInfo.Port;
        }

        /// <summary>
        /// Looks up areaName in a key=value file and splits the value on ':' into address and port.
        /// As a side effect it rebuilds AQJR from the file's keys.
        /// </summary>
        private TaxAddress GetTaxAddress(string configfile, string areaName)
        {
            logger.Info("读取税局配置文件：" + configfile);
            var domain = GetMapFile(configfile);
            AQJR = new ObservableCollection<string>(domain.Keys.ToList());
            string nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
            // A missing area is reported and gives no address.
            if (!domain.ContainsKey(areaName))
            {
                DialogHelper.ShowOK("未查找到税号所在地区的税局域名", "提示");
                return new TaxAddress();
            }
            string value = domain[areaName];
            string[] valueWithProtocol = value.Split(':');
            if (valueWithProtocol.Count() == 3)
            {
                return new TaxAddress()
                {
                    Address = valueWithProtocol[0] + ":" + valueWithProtocol[1],
                    Port = valueWithProtocol[2]
                };
            }

            // Otherwise the first two parts are used: "host:7001" gives Address "host" and Port
            // "7001".
            return new TaxAddress()
            {
                Address = valueWithProtocol[0],
                Port = valueWithProtocol[1]
            };
        }

        /// <summary>
        /// Fills AuthInfo for the contact authentication panel. Nsrsbh comes from the tax device,
        /// and the address comes from PrivateApi.GetTaxAddress and is also copied to
        /// TaxMechToken.TaxAddress. ConnectState starts with the same text that ChangeAuthStatus
        /// sets on failure.
        /// </summary>
        private void InitAuthInfo()
        {
            AuthInfo.Nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
            AuthInfo.TaxName = "北京";
            var address = PrivateApi.GetTaxAddress(AuthInfo.Nsrsbh);
            AuthInfo.TaxAddress = address;
            TaxMechToken.TaxAddress = address;
            AuthInfo.ConnectState = "未连接";
        }

        /// <summary>
        /// Handler for the "ChangeAuth" message. It sets ConnectState to the connected or
        /// not-connected text and ends the loading state that the "StartAuth" message turned on.
        /// </summary>
        public void ChangeAuthStatus(bool isSuccess)
        {
            if (isSuccess)
            {
                AuthInfo.ConnectState = "已连接";
            }
            else
            {
                AuthInfo.ConnectState = "未连接";
            }
            AuthInfo.IsLoading = false;
        }

        /// <summary>
        /// Handler for the "SelectedEquip" message. A null or empty SelectedTaxmeches gives an
        /// empty list. In isZalvolia mode BRZ becomes true when any selected Taxmech has
        /// Authentication "1", ignoring case. OnKPOrRzInfoModify then recomputes BKP, BRZ and panel
        /// visibility from SelectedBiStation, and throws if no station is selected.
        /// </summary>
        public void SelectedEquip()
        {
            List<Taxmech> taxmeches = new List<Taxmech>();
            if (SelectedTaxmeches != null && SelectedTaxmeches.Count() > 0)
            {
                foreach (var item in SelectedTaxmeches)
                {
                    taxmeches.Add(item);
                }
            }
            if (isZalvolia)
            {
                Taxmech selectedAuthTaxmech = taxmeches?.Find(p => { return !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase); });
                BRZ = selectedAuthTaxmech != null;
            }
            OnKPOrRzInfoModify(SelectedBiStation);
        }


        /// <summary>
        /// Returns the first selected Taxmech whose Authentication is "1", ignoring case, or null.
        /// Enumerating SelectedTaxmeches requires it to be non-null.
        /// </summary>
        private Taxmech GetSelectedAuthTaxmech()
        {
            List<Taxmech> taxmeches = new List<Taxmech>();
            foreach (var item in SelectedTaxmeches)
            {
                taxmeches.Add(item);
            }
            Taxmech selectedAuthTaxmech = taxmeches?.Find(p => { return !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase); });
            return selectedAuthTaxmech;
        }

        /// <summary>
        /// Derives BKP and BRZ from a billing station and sets panel visibility from them. BKP is
        /// true when IsInvoice is "Y" in any case. Without isZalvolia, BRZ follows IsVatCheck the
        /// same way; with it, BRZ follows the selected equipment's Authentication.
        /// </summary>
        public void OnKPOrRzInfoModify(Billingstation billingstation)
        {
            // A null station throws with a message asking the user to log in again; SelectedEquip
            // and IsZDYT pass SelectedBiStation straight through.
            if (billingstation == null)
            {
                throw new Exception("获取开票点列表出错，请尝试重新登录");
            }
            if (!string.IsNullOrEmpty(billingstation.IsInvoice) && billingstation.IsInvoice.ToUpper() == "Y")
            {
                BKP = true;
            }
            else
            {
                BKP = false;
            }

            if (!isZalvolia)
            {
                if (!string.IsNullOrEmpty(billingstation.IsVatCheck) && billingstation.IsVatCheck.ToUpper() == "Y")
                {
                    BRZ = true;
                }
                else
                {
                    BRZ = false;
                }
            }
            else
            {
                Taxmech selectedAuthTaxmech = GetSelectedAuthTaxmech();
                BRZ = selectedAuthTaxmech != null;
            }
            // The four branches reduce to one rule: BZDYTVis and SoftFolderVis are Visible when
            // BKP is true and Collapsed otherwise, whatever BRZ is. Example: IsInvoice "y" and
            // IsVatCheck null give BKP true and BRZ false, so both panels are visible.
            if (BKP && !BRZ)
            {
                BZDYTVis = Visibility.Visible;
                SoftFolderVis = Visibility.Visible;
            }
            else if (BKP && BRZ)
            {
                BZDYTVis = Visibility.Visible;
                SoftFolderVis = Visibility.Visible;


            }
            else if (!BKP && BRZ)
            {
                BZDYTVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;


            }
            else
            {
                BZDYTVis = Visibility.Collapsed;
                SoftFolderVis = Visibility.Collapsed;
            }
            // An empty ServicePath falls back to the same default as its field initializer, so a
            // cleared path is restored whenever the station flags are recomputed.
            if (string.IsNullOrEmpty(ServicePath))
            {
                ServicePath = "/acceptFramework/UniAcceptService";
            }
        }

        /// <summary>
        /// Each warning event runs WarningInvoice once; it sleeps 5 seconds before its pop-up.
        /// </summary>
        private void RegisterEvent()
        {
            // NoticeEventClass events are static, so these subscriptions keep this instance
            // reachable, and each constructed instance adds its own handlers. RefreshInvoice goes
            // through RefResh, which hands the data refresh to the UI dispatcher.
            NoticeEventClass.WarningInvoice += WarningInvoice;
            NoticeEventClass.RefreshInvoice += RefResh;
            _rmf = new ReceiveMsgFactory();
            NoticeEventClass.ConsumerReceived += _rmf.Consumer_Received;
            // Handlers registered with this instance as recipient are matched by token:
            // "ChangeAuth" and "StartAuth" drive AuthInfo, and "GetToken" starts
            // TaxMechToken.StartGettoken on a task so the sender is not held up.
            Messenger.Default.Register<bool>(this, "ChangeAuth", isSuccess =>
            {
                ChangeAuthStatus(isSuccess);
            });
            Messenger.Default.Register<bool>(this, "GetToken", o =>
            {
                Task.Factory.StartNew(() =>
                {
                    TaxMechToken.StartGettoken();
                });
            });
            // This handler is registered with the string "SelectedEquip" as recipient rather than
            // this instance, so unregistering this view model leaves it in place.
            Messenger.Default.Register<string>("SelectedEquip", "SelectedEquip", targetView =>
            {
                SelectedEquip();
            });
            Messenger.Default.Register<bool>(this, "StartAuth", o =>
            {
                AuthInfo.IsLoading = true;
            });
            // StopServices closes the message gate through StopService and shows the error text;
            // the running services themselves are not stopped here.
            NoticeEventClass.StopServices += errorMsg =>
            {
                StopService();
                SetStatus(errorMsg);
            };
        }



        #region UI

        public Visibility SoftFolderVis
        {
            get { return _SoftFolderVis; }
            set
            {
                _SoftFolderVis = value;
                RaisePropertyChanged(() => SoftFolderVis);
            }
        }

        public Visibility BZDYTVis
        {
            get { return _BZDYTVis; }
            set
            {
                _BZDYTVis = value;
                RaisePropertyChanged(() => BZDYTVis);
            }
        }

        public Visibility EquipmentidVis
        {
            get { return _EquipmentidVis; }
            set
            {
                _EquipmentidVis = value;
                RaisePropertyChanged(() => EquipmentidVis);
            }
        }

        /// <summary>
        /// SwitchInfoByBillStation replaces this collection, while SelectedAllTaxmeches refills it
        /// in place. The start sequence reads it to decide which equipment gets message services.
        /// </summary>
        public ObservableCollection<Taxmech> SelectedTaxmeches
        {
            get { return _SelectedTaxmeches; }
            set
            {
                _SelectedTaxmeches = value;
                RaisePropertyChanged(() => SelectedTaxmeches);
            }
        }

        /// <summary>
        /// Setting the station does not recompute BKP, BRZ or visibility; callers run
        /// OnKPOrRzInfoModify or IsZDYT for that.
        /// </summary>
        public Billingstation SelectedBiStation
        {
            get { return _selectedBiStation; }
            set
            {
                _selectedBiStation = value;
                RaisePropertyChanged(() => SelectedBiStation);
            }
        }

        public bool BKP
        {
            get { return _bKP; }
            set
            {
                _bKP = value;
                RaisePropertyChanged(() => BKP);
            }
        }

        public bool BZDYT
        {
            get { return _bZDYT; }
            set
            {
                _bZDYT = value;
                RaisePropertyChanged(() => BZDYT);
            }
        }

        /// <summary>
        /// Set by OnKPOrRzInfoModify, SelectedEquip and IsZDYT, and saved as bRZ by
        /// GetInvoiceSetting. With BRZ but not BKP, CheckBeforeStartService skips the device check
        /// and DoStartService skips InitDevice.
        /// </summary>
        public bool BRZ
        {
            get { return _bRZ; }
            set
            {
                _bRZ = value;
                RaisePropertyChanged(() => BRZ);
            }
        }

        public string SoftFolderPath
        {
            get { return _softFolderPath; }
            set
            {
                _softFolderPath = value;
                RaisePropertyChanged(() => SoftFolderPath);
            }
        }

        public Visibility CzyVis
        {
            get { return _CzyVis; }
            set
            {
                _CzyVis = value;
                RaisePropertyChanged(() => CzyVis);
            }
        }


        public string SelectedCzy
        {
            get { return _SelectedCzy; }
            set
            {
                _SelectedCzy = value;
                RaisePropertyChanged(() => SelectedCzy);
            }
        }

        public string PTFPText
        {
            get
            {
                return _PTFPText;
            }
            set
            {
                _PTFPText = value;
                RaisePropertyChanged(() => PTFPText);
            }
        }

        public string JSFPText
        {
            get
            {
                return _JSFPText;
            }
            set
            {
                _JSFPText = value;
                RaisePropertyChanged(() => JSFPText);
            }
        }

        public Visibility FPVis
        {
            get
            {
                return _FPVis;
            }
            set
            {
                _FPVis = value;
                RaisePropertyChanged(() => FPVis);
            }
        }

        public ObservableCollection<string> PrinterSource
        {
            get
            {

                return _PrinterSource;
            }
            set
            {
                _PrinterSource = value;
                RaisePropertyChanged(() => PrinterSource);
            }
        }


        public Visibility PrintGroupVis
        {
            get { return _PrintGroupVis; }
            set
            {
                _PrintGroupVis = value;
                RaisePropertyChanged(() => PrintGroupVis);
            }
        }

        /// <summary>
        /// Saved as PrintSetting.bPrint; AppendLogContext records SelectedPT only when it is true.
        /// </summary>
        public bool bPrint
        {
            get { return _bPrint; }
            set
            {
                _bPrint = value;
                RaisePropertyChanged(() => bPrint);
            }
        }

        public bool bVertical
        {
            get { return _bVertical; }
            set
            {
                _bVertical = value;
                RaisePropertyChanged(() => bVertical);
            }
        }

        /// <summary>
        /// Margins are kept as text for binding. CreateSetting parses each one with float.Parse,
        /// treating null or empty as 0, and GetInvoiceSetting saves the text unchanged.
        /// </summary>
        public string TopMarginZP
        {
            get { return _TopMarginZP; }
            set
            {
                _TopMarginZP = value;
                RaisePropertyChanged(() => TopMarginZP);
            }
        }

        public string LeftMarginPT
        {
            get { return _LeftMarginPT; }
            set
            {
                _LeftMarginPT = value;
                RaisePropertyChanged(() => LeftMarginPT);
            }
        }

        public string LeftMarginJDC
        {
            get { return _LeftMarginJDC; }
            set
            {
                _LeftMarginJDC = value;
                RaisePropertyChanged(() => LeftMarginJDC);
            }
        }
        public string TopMarginJDC
        {
            get { return _TopMarginJDC; }
            set
            {
                _TopMarginJDC = value;
                RaisePropertyChanged(() => TopMarginJDC);
            }
        }
        public string LeftMarginESC
        {
            get { return _LeftMarginESC; }
            set
            {
                _LeftMarginESC = value;
                RaisePropertyChanged(() => LeftMarginESC);
            }
        }
        public string TopMarginESC
        {
            get { return _TopMarginESC; }
            set
            {
                _TopMarginESC = value;
                RaisePropertyChanged(() => TopMarginESC);
            }
        }
        public string TopMarginJS
        {
            get { return _TopMarginJS; }
            set
            {
                _TopMarginJS = value;
                RaisePropertyChanged(() => TopMarginJS);
            }
        }
        public string LeftMarginJS
        {
            get { return _LeftMarginJS; }
            set
            {
                _LeftMarginJS = value;
                RaisePropertyChanged(() => LeftMarginJS);
            }
        }

        /// <summary>
        /// TopMarginPT and LeftMarginZP use lower-case backing fields, which CreateSetting reads
        /// directly instead of the properties.
        /// </summary>
        public string TopMarginPT
        {
            get { return topMarginPT; }
            set
            {
                topMarginPT = value;
                RaisePropertyChanged(() => TopMarginPT);
            }
        }

        public string LeftMarginZP
        {
            get { return leftMarginZP; }
            set
            {
                leftMarginZP = value;
                RaisePropertyChanged(() => LeftMarginZP);
            }
        }

        public string SelectedPT
        {
            get { return _SelectedPT; }
            set
            {
                _SelectedPT = value;
                RaisePropertyChanged(() => SelectedPT);
            }
        }
        public string SelectedZP
        {
            get { return _SelectedZP; }
            set
            {
                _SelectedZP = value;
                RaisePropertyChanged(() => SelectedZP);
            }
        }

        public string SelectedJDC
        {
            get { return _SelectedJDC; }
            set
            {
                _SelectedJDC = value;
                RaisePropertyChanged(() => SelectedJDC);
            }
        }
        public string SelectedESC
        {
            get { return _SelectedESC; }
            set
            {
                _SelectedESC = value;
                RaisePropertyChanged(() => SelectedESC);
            }
        }
        public string SelectedJP
        {
            get { return _SelectedJP; }
            set
            {
                _SelectedJP = value;
                RaisePropertyChanged(() => SelectedJP);
            }
        }

        public string SelectedPTQD
        {
            get { return _SelectedPTQD; }
            set
            {
                _SelectedPTQD = value;
                RaisePropertyChanged(() => SelectedPTQD);
            }
        }
        public string SelectedZPQD
        {
            get { return _SelectedZPQD; }
            set
            {
                _SelectedZPQD = value;
                RaisePropertyChanged(() => SelectedZPQD);
            }
        }
        public string LeftMarginPTQD
        {
            get { return _LeftMarginPTQD; }
            set
            {
                _LeftMarginPTQD = value;
                RaisePropertyChanged(() => LeftMarginPTQD);
            }
        }
        public string TopMarginPTQD
        {
            get { return _TopMarginPTQD; }
            set
            {
                _TopMarginPTQD = value;
                RaisePropertyChanged(() => TopMarginPTQD);
            }
        }
        public string LeftMarginZPQD
        {
            get { return _LeftMarginZPQD; }
            set
            {
                _LeftMarginZPQD = value;
                RaisePropertyChanged(() => LeftMarginZPQD);
            }
        }
        public string TopMarginZPQD
        {
            get { return _TopMarginZPQD; }
            set
            {
                _TopMarginZPQD = value;
                RaisePropertyChanged(() => TopMarginZPQD);
            }
        }

        public Visibility TaxStationVis
        {
            get { return _TaxStationVis; }
            set
            {
                _TaxStationVis = value;
                RaisePropertyChanged(() => TaxStationVis);
            }
        }

        public AuthModel AuthInfo
        {
            get { return _AuthInfo; }
            set
            {
                _AuthInfo = value;
                RaisePropertyChanged(() => AuthInfo);
            }
        }




        public ObservableCollection<string> AQJR
        {
            get { return _AQJR; }
            set
            {
                _AQJR = value;
                RaisePropertyChanged(() => AQJR);
            }
        }


        public string ServicePath
        {
            get { return _ServicePath; }
            set
            {
                _ServicePath = value;
                RaisePropertyChanged(() => ServicePath);
            }
        }

        public string SelectedAQJR
        {
            get { return _SelectedAQJR; }
            set
            {
                _SelectedAQJR = value;
                RaisePropertyChanged(() => SelectedAQJR);
            }
        }

        /// <summary>
        /// Queries the tax device on every read, passing the stored tax-card password; the result
        /// is not cached.
        /// </summary>
        public string SwjgDm
        {
            get
            {
                var taxDev = AbstractTaxDevice.GetTaxDevice();
                var taxcardPwd = AppConfigHelper.GetInstance().TaxcardPwd;
                return taxDev.GetSwjgdm(taxcardPwd.TaxPWD).SwjgDm;

            }
        }

        private Visibility _SoftFolderVis;
        private Visibility _BZDYTVis;
        private Visibility _EquipmentidVis;
        private Billingstation _selectedBiStation;
        private bool _bKP;
        private bool _bZDYT;
        private bool _bRZ;
        private string _softFolderPath;
        private string _SelectedCzy;
        private string _PTFPText;
        private string _JSFPText;
        private Visibility _FPVis;
        private Visibility _PrintGroupVis;
        private bool _bPrint;
        private bool _bVertical;
        private string _TopMarginZP;
        private string _LeftMarginPT;
        private string _LeftMarginJDC;
        private string _TopMarginJDC;
        private string _LeftMarginESC;
        private string _TopMarginESC;
        private string _TopMarginJS;
        private string _LeftMarginJS;
        private string topMarginPT;
        private string leftMarginZP;
        private string _SelectedPT;
        private string _SelectedZP;
        private string _SelectedJDC;
        private string _SelectedESC;
        private string _SelectedJP;
        private string _SelectedPTQD;
        private string _SelectedZPQD;
        private string _LeftMarginPTQD;
        private string _TopMarginPTQD;
        private string _LeftMarginZPQD;
        private string _TopMarginZPQD;
        private Visibility _TaxStationVis;
        private ObservableCollection<string> _AQJR;
        private string _SelectedAQJR;
        private string _BWServerIP;
        private string _BWServerPort;
        private string _TerminalIdentify;
        private string _KeyPassword;
        private string _FplshInfo;
        private string _FpHM;
        private string _InvoiceFpHM;
        private string _InvoiceFplshInfo;
        private FplxInfo _selectedFplxInfo;
        private FplxInfo _SelectedInvoiceFplxInfo;

        private Visibility _BusyProgressVis = Visibility.Collapsed;

        public ObservableCollection<Billingstation> BillstationSource { get; set; } = new ObservableCollection<Billingstation>();
        private ObservableCollection<Taxmech> _SelectedTaxmeches = new ObservableCollection<Taxmech>();

        private Visibility _CzyVis = Visibility.Collapsed;
        public ObservableCollection<string> Czy { get; set; } = new ObservableCollection<string>();

        private ObservableCollection<string> _PrinterSource = new ObservableCollection<string>();
        private AuthModel _AuthInfo = new AuthModel();
        /// <summary>
        /// The same default is restored by OnKPOrRzInfoModify whenever the path is empty.
        /// </summary>
        private string _ServicePath = "/acceptFramework/UniAcceptService";
        /// <summary>
        /// BWServerIP, BWServerPort, TerminalIdentify and KeyPassword skip notification on
        /// unchanged values. CreateSetting maps them to bwServerIP, serverPort (80 when empty),
        /// kpzdbs and skyskl.
        /// </summary>
        public string BWServerIP
        {
            get
            {
                return _BWServerIP;
            }
            set
            {
                if (_BWServerIP == value)
                {
                    return;
                }
                _BWServerIP = value;
                RaisePropertyChanged(() => BWServerIP);
            }
        }
        public string BWServerPort
        {
            get
            {
                return _BWServerPort;
            }
            set
            {
                if (_BWServerPort == value)
                {
                    return;
                }
                _BWServerPort = value;
                RaisePropertyChanged(() => BWServerPort);
            }
        }
        public string TerminalIdentify
        {
            get
            {
                return _TerminalIdentify;
            }
            set
            {
                if (_TerminalIdentify == value)
                {
                    return;
                }
                _TerminalIdentify = value;
                RaisePropertyChanged(() => TerminalIdentify);
            }
        }
        public string KeyPassword
        {
            get
            {
                return _KeyPassword;
            }
            set
            {
                if (_KeyPassword == value)
                {
                    return;
                }
                _KeyPassword = value;
                RaisePropertyChanged(() => KeyPassword);
            }
        }

        //开票历史查询相关
        public ICommand ChangedInoviceInfoCommand => new RelayCommand(() =>
        {
            RefReshData();
        });

        /// <summary>
        /// Current page of each list; RfreshInvoice and RefreshInvoiceHis clear and refill these.
        /// </summary>
        public ObservableCollection<InvoiceApply> InvoiceApplys { get; set; } = new ObservableCollection<InvoiceApply>();

        public ObservableCollection<InvoiceHis> InvoiceHises { get; set; } = new ObservableCollection<InvoiceHis>();

        public ObservableCollection<InvVolumeApp> FPStocks { get; set; } = new ObservableCollection<InvVolumeApp>();

        public ObservableCollection<InvoiceApply> InvoiceApplysSource { get; set; } = new ObservableCollection<InvoiceApply>();

        public ObservableCollection<InvoiceHis> InvoiceHisesSource { get; set; } = new ObservableCollection<InvoiceHis>();


        /// <summary>
        /// One-based page numbers set by the pager NavCommands. The query offset is (page - 1)
        /// times CountPerPage, so page 3 at 20 per page skips 40 rows.
        /// </summary>
        int IndexHis = 1;

        int IndexInvoice = 1;

        /// <summary>
        /// Each refresh passes the total count and the current page to FillPages; InitSource wires
        /// their NavCommand and CountPerPageChangeCommand.
        /// </summary>
        public PaginationModel PaginationModelHis { get; set; } = new PaginationModel();
        public PaginationModel PaginationModelInvoice { get; set; } = new PaginationModel();

        /// <summary>
        /// Invoice-type filter options shared by both lists; InitlizeFplxConfig fills it and
        /// selects its first entry for both.
        /// </summary>
        public ObservableCollection<FplxInfo> FPLX { get; set; } = new ObservableCollection<FplxInfo>();

        /// <summary>
        /// Uses the station's full equipment list rather than the selection. In isZalvolia mode BRZ
        /// is first set from any station Taxmech with Authentication "1". OnKPOrRzInfoModify then
        /// sets BRZ again from the selected equipment, so the final value follows the selection. A
        /// null SelectedBiStation throws before that call.
        /// </summary>
        public void IsZDYT()
        {
            List<Taxmech> taxmeches = new List<Taxmech>();
            List<Taxmech> lt = SelectedBiStation.Taxmeches;
            if (lt != null)
            {
                taxmeches.AddRange(lt);
            }
            if (isZalvolia)
            {
                Taxmech selectedAuthTaxmech = taxmeches?.Find(p => { return !string.IsNullOrEmpty(p.Authentication) && p.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase); });
                BRZ = selectedAuthTaxmech != null;
            }
            OnKPOrRzInfoModify(SelectedBiStation);
        }


        /// <summary>
        /// Clears and refills the existing collection so bindings to it see the change;
        /// SelectedBiStation and its Taxmeches must be non-null.
        /// </summary>
        public void SelectedAllTaxmeches()
        {
            SelectedTaxmeches.Clear();
            foreach (var item in SelectedBiStation.Taxmeches)
            {
                SelectedTaxmeches.Add(item);
            }
        }

        public string FplshInfo
        {
            get { return _FplshInfo; }
            set
            {
                _FplshInfo = value;
                RaisePropertyChanged(() => FplshInfo);
            }
        }

        public string FpHm
        {
            get { return _FpHM; }
            set
            {
                _FpHM = value;
                RaisePropertyChanged(() => FpHm);
            }
        }

        public string InvoiceFpHm
        {
            get { return _InvoiceFpHM; }
            set
            {
                _InvoiceFpHM = value;
                RaisePropertyChanged(() => InvoiceFpHm);
            }
        }

        public string InvoiceFplshInfo
        {
            get { return _InvoiceFplshInfo; }
            set
            {
                _InvoiceFplshInfo = value;
                RaisePropertyChanged(() => InvoiceFplshInfo);
            }
        }

        public FplxInfo SelectedFplxInfo
        {
            get { return _selectedFplxInfo; }
            set
            {
                _selectedFplxInfo = value;
                RaisePropertyChanged(() => SelectedFplxInfo);
            }
        }

        public FplxInfo SelectedInvoiceFplxInfo
        {
            get { return _SelectedInvoiceFplxInfo; }
            set
            {
                _SelectedInvoiceFplxInfo = value;
                RaisePropertyChanged(() => SelectedInvoiceFplxInfo);
            }
        }
        #endregion UI

        /// <summary>
        /// Handler for NoticeEventClass.RefreshInvoice. BeginInvoke queues RefReshData on the UI
        /// thread because it clears and fills bound ObservableCollections, and the event may be
        /// raised from another thread.
        /// </summary>
        private void RefResh()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                RefReshData();
            }));
        }


        private void RefReshInit()
        {
            RefReshData();
        }

        /// <summary>
        /// Loads one history page filtered by SelectedFplxInfo.Code, FplshInfo and FpHm. The page
        /// count passed to FillPages comes from GetInvoiceHisPageCount, which takes no filter
        /// arguments. SelectedFplxInfo must be set, and InitlizeFplxConfig sets it before the first
        /// refresh.
        /// </summary>
        private void RefreshInvoiceHis()
        {
            InvoiceHises.Clear();
            var invoiceshis = Db.GetInstance().GetInvoiceHisPageInfo((IndexHis - 1) * PaginationModelHis.CountPerPage, PaginationModelHis.CountPerPage, SelectedFplxInfo.Code, FplshInfo, FpHm);
            PaginationModelHis.FillPages(Db.GetInstance().GetInvoiceHisPageCount(), IndexHis);
            foreach (var item in invoiceshis)
            {
                InvoiceHises.Add(item);
            }
        }

        /// <summary>
        /// Same paging as RefreshInvoiceHis, for invoice requests, using SelectedInvoiceFplxInfo,
        /// InvoiceFplshInfo and InvoiceFpHm as filters.
        /// </summary>
        private void RfreshInvoice()
        {
            InvoiceApplys.Clear();

            var invoices = Db.GetInstance().GetInvoicePageInfo((IndexInvoice - 1) * PaginationModelInvoice.CountPerPage, PaginationModelInvoice.CountPerPage, SelectedInvoiceFplxInfo.Code, InvoiceFplshInfo, InvoiceFpHm);
            PaginationModelInvoice.FillPages(Db.GetInstance().GetInvoicePageCount(), IndexInvoice);
            foreach (var item in invoices)
            {
                InvoiceApplys.Add(item);
            }
        }


        /// <summary>
        /// Fills FPLX with fixed invoice types and their codes, then inserts an entry with code "0"
        /// at index 0 so both type filters start on it. FPLX is appended to, not cleared first.
        /// </summary>
        private void InitlizeFplxConfig()
        {
            FplxInfo hx = new FplxInfo("增值税电子普通发票", "1");
            FplxInfo zy = new FplxInfo("增值税电子专用发票", "2");
            FplxInfo pt = new FplxInfo("增值税普通发票", "3");
            FplxInfo zyfp = new FplxInfo("增值税专用发票", "4");
            FplxInfo jdc = new FplxInfo("机动车销售统一发票", "5");
            FplxInfo hxcyy = new FplxInfo("增值税电子普通发票(成品油)", "8");
            FplxInfo jscyy = new FplxInfo("增值税卷式发票(成品油)", "9");
            FplxInfo ptcyy = new FplxInfo("增值税普通发票(成品油)", "10");
            FplxInfo zycyy = new FplxInfo("增值税专用发票(成品油)", "11");
            FplxInfo zyjsj = new FplxInfo("增值税普通发票(卷式)", "12");
            FplxInfo esc = new FplxInfo("二手车销售统一发票", "15");
            FplxInfo hzphb = new FplxInfo("红字信息表", "401");
            FPLX.Add(hx);
            FPLX.Add(zy);
            FPLX.Add(pt);
            FPLX.Add(zyfp);
            FPLX.Add(jdc);
            FPLX.Add(hxcyy);
            FPLX.Add(jscyy);
            FPLX.Add(ptcyy);
            FPLX.Add(zycyy);
            FPLX.Add(zyjsj);
            FPLX.Add(esc);
            FPLX.Add(hzphb);
            FPLX.Insert(0, new FplxInfo("全部", "0"));
            SelectedFplxInfo = FPLX.FirstOrDefault();
            SelectedInvoiceFplxInfo = FPLX.FirstOrDefault();
        }
        /// <summary>
        /// Puts the UI and the main view model into the stopped state. It stops and drops the HTTP
        /// return sender so the next IndicateRunningService creates a fresh one, and stops every
        /// service recorded in _services. MessageListener.ServiceStatus is left as it is. Many
        /// failure paths call it, sometimes more than once for one start.
        /// </summary>
        public void IndicateStoppedService()
        {
            SetStatus("服务已停止");
            main.IsBusyService = false;
            main.IsServiceChecked = false;
            main.IsServiceEnable = true;
            if (sendReturnByHttp != null)
            {
                sendReturnByHttp.Stop();
                sendReturnByHttp = null;
            }
            TaxInfoEnable = true;
            ServiceDisConnect();
        }

        /// <summary>
        /// Null entries are skipped; the list itself is kept until DoStartService replaces it on
        /// the next start.
        /// </summary>
        public void ServiceDisConnect()
        {
            if (_services != null)
            {
                foreach (var service in _services)
                {
                    service?.Stop();
                }
            }
        }

        /// <summary>
        /// TaxNsrsbh comes from the tax device. InitlizeFplxConfig must run before RefReshInit
        /// because both refreshes read the selected invoice type's Code. Each pager's NavCommand
        /// sets its page number and refreshes both lists. Changing the page size refreshes without
        /// resetting the page index.
        /// </summary>
        private void InitSource()
        {
            TaxNsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
            this.InitlizeFplxConfig();
            PaginationModelHis.NavCommand = new RelayCommand<object>((obj) =>
            {
                // int.Parse throws for a non-numeric command parameter, so the pager must pass a
                // page number.
                this.IndexHis = int.Parse(obj.ToString());
                RefReshData();
            });
            PaginationModelHis.CountPerPageChangeCommand = new RelayCommand(() =>
            {
                RefReshData();
            });
            PaginationModelInvoice.NavCommand = new RelayCommand<object>((obj) =>
            {
                this.IndexInvoice = int.Parse(obj.ToString());
                RefReshData();
            });
            PaginationModelInvoice.CountPerPageChangeCommand = new RelayCommand(() =>
            {
                RefReshData();
            });
            RefReshInit();
            chartViewModel = ServiceLocator.Current.GetInstance<ChartViewModel>();
        }




        private void InitVersion()
        {
            var version = ProgramHelper.GetPublishedVersion();
            this.Version = version.ToString();
        }


        /// <summary>
        /// Lists installed printer names through System.Drawing.Printing. A failure is logged and
        /// leaves PrinterSource with the names added so far. InitlizePrintSetting falls back to its
        /// first entry, or to null when it is empty.
        /// </summary>
        private void InitPrinter()
        {
            try
            {
                foreach (var printer in PrinterSettings.InstalledPrinters)
                {
                    this.PrinterSource.Add(printer.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error($"InitPrinter message:{ex.Message},{ex.StackTrace},{ex.InnerException}");
            }
        }



        /// <summary>
        /// Starts the service in three chained stages. The first task runs IndicateStartService,
        /// SaveSelectedTaxmech and DoApplySettings. The first continuation turns a fault or a false
        /// result into a stop and cancels doStartServiceSource; otherwise it runs DoStartService.
        /// The second continuation shows a fault's message, resets the UI on cancellation, reports
        /// each selected Taxmech as UNCONNECTED on a false result, and calls CompleteService on
        /// success.
        /// </summary>
        public virtual void StartService()
        {
            CancellationTokenSource doStartServiceSource = new CancellationTokenSource();
            CancellationTokenSource token = new CancellationTokenSource();
            // allSource is linked to both sources, so the second continuation sees cancellation
            // once the first continuation cancels doStartServiceSource.
            CancellationTokenSource allSource = CancellationTokenSource.CreateLinkedTokenSource(token.Token, doStartServiceSource.Token);
            bool isBranchConfig = !BKP && BRZ;//请求税号信息
            // When BRZ is set and ConfigFileHelper finds no local host, the DownLoadLocalServer
            // dialog is shown modally through UICaller before any task starts.
            if (!ConfigFileHelper.IsExistLocalHost() && BRZ)
            {
                UICaller.Invoke(() =>
                {
                    new DownLoadLocalServer().ShowDialog();
                });
            }
            Task.Factory.StartNew(() =>
            {

                IndicateStartService();
                this.SaveSelectedTaxmech();
                return DoApplySettings();
            }, token.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // The cancellation happens inside this continuation, after it has started, so
                    // its task still completes with false. The second continuation detects it
                    // through allSource before reading that result.
                    doStartServiceSource.Cancel();
                    logger.Info("DoApplySettings faulted");
                    Exception exception = t.Exception.InnerException;
                    logger.Error($"DoApplySettings Message: {exception.Message}{Environment.NewLine}StackTrace: {exception.StackTrace}{Environment.NewLine}InnerException: {exception.InnerException?.ToString()}");
                    IndicateStoppedService();
                    return CHECK_FAILED;
                }
                if (t.Result)//成功
                {
                    return DoStartService();
                }

                logger.Info("DoApplySettings applyresualt false");
                doStartServiceSource.Cancel();
                IndicateStoppedService();
                return CHECK_FAILED;
            }, doStartServiceSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Exception exception = t.Exception.InnerException;
                    logger.Error($"DoStartService continue Message: {exception.Message}{Environment.NewLine}StackTrace: {exception.StackTrace}{Environment.NewLine}InnerException: {exception.InnerException?.ToString()}");
                    // Shows the first inner exception's message. An exception thrown by
                    // DoStartService, such as the one from IsConnectSocket, faults the first
                    // continuation and arrives here.
                    SetStatus(t.Exception.InnerExceptions[0].Message);
                    ResetUiWhenServiceChange(CHECK_FAILED);
                    IndicateStoppedService();
                    return;

                }
                if (allSource.IsCancellationRequested)
                {
                    ResetUiWhenServiceChange(CHECK_FAILED);
                    IndicateStoppedService();
                    return;
                }
                // A false result from DoStartService reaches here; every selected Taxmech is
                // reported to PrivateApi as UNCONNECTED.
                if (!t.Result)
                {
                    foreach (var item in SelectedTaxmeches)
                    {
                        PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED, item.Mechcode);//启动失败20
                    }
                    IndicateStoppedService();
                    return;

                }
                CompleteService();
            });
        }



        /// <summary>
        /// Marks the start as in progress and locks the tax-info panel; StartService calls it from
        /// its worker task.
        /// </summary>
        protected void IndicateStartService()
        {
            SetStatus("正在启动服务...");
            main.IsBusyService = true;
            main.IsServiceEnable = false;
            main.IsServiceChecked = true;
            TaxInfoEnable = false;
        }

        /// <summary>
        /// Writes the equipment list the services will use into AppConfigHelper. The branch follows
        /// the saved Setting.bZDYT, not the BZDYT property. When it is set, every Taxmech of the
        /// selected station is copied into the existing list. Otherwise the list object is replaced
        /// by a copy of SelectedTaxmeches, which is empty when nothing is selected.
        /// </summary>
        protected void SaveSelectedTaxmech()
        {
            AppConfigHelper.GetInstance().SelectedTaxmechList.Clear();
            if (AppConfigHelper.GetInstance().Setting.bZDYT)
            {
                foreach (var item in SelectedBiStation.Taxmeches)
                {
                    AppConfigHelper.GetInstance().SelectedTaxmechList.Add(item);
                }
            }
            else
            {
                List<Taxmech> taxmechList = new List<Taxmech>();
                var selected = SelectedTaxmeches;
                if (selected.Count > 0)
                {
                    taxmechList = selected.ToList();
                }
                AppConfigHelper.GetInstance().SelectedTaxmechList = taxmechList;
            }
        }

        /// <summary>
        /// FindResource throws when the key is missing, and the cast throws if the resource is not
        /// a string.
        /// </summary>
        public string FindString(string key)
        {
            return (string)System.Windows.Application.Current.FindResource(key);
        }

        public void PrinterCheck()
        {
        }


        /// <summary>
        /// Status-only helpers for device detection; they change nothing else.
        /// </summary>
        public void IndicateDetectingUsb()
        {
            SetStatus("检测税控盘...");
        }
        public void IndicateDeviceLeave()
        {
            SetStatus("税控盘已拔出");
        }
        public void IndicateDeviceArrive()
        {
            SetStatus("航信税控盘已插入");
        }



        /// <summary>
        /// Saves through AppConfigHelper and reports the outcome in the status growl. A failure is
        /// logged and returns false instead of propagating.
        /// </summary>
        public bool SaveInvoiceSettingSync(InvoiceSetting setting)
        {
            try
            {
                AppConfigHelper.GetInstance().SaveSettings(setting);
                SetStatus("配置正确，已经保存");
                return true;
            }
            catch (Exception ex)
            {
                SetStatus("配置文件保存出现错误");
                logger.Info("配置文件保存出现错误:" + ex.Message + "," + ex.StackTrace);
                return false;
            }
        }







        /// <summary>
        /// 库存预警
        /// </summary>
        private void WarningInvoice()
        {
            // The handler runs synchronously on whichever thread raises
            // NoticeEventClass.WarningInvoice, so that thread is held for the whole wait.
            Thread.Sleep(5000);//弹窗和库存预警提示冲突（开窗体会黑屏）
            NoticeEventClass.ShowPopMsg("您的发票空白票数量过少，请及时到税务局购买发票，防止开票业务中断。", "提醒");
        }

        public CompositeService ResetMQService()
        {
            try
            {
                logger.Info("重启服务");
                mqinitServices.Clear();
                var mqService = new RabbitMqService(AppConfigHelper.GetInstance().Setting.EquipmentCode, "1.0.0.0");
                // The tax software's result files are watched whatever the channel.
                _fileListenerService = new CompositeService(new List<IService> { new EinvoiceFileListenerService(mqService), new PaperInvoiceFileListenerService(mqService) });
                IList<IService> listService = new List<IService>();
                if (SelectedTaxmeches.Count == 0)
                {
                    SetStatus("选择的税控设备数量为空，请重新选择");
                    throw new Exception("选择的税控设备数量为空，请重新选择");
                }
                var taxmechCodeList = SelectedTaxmeches.Select(x => x.Mechcode).ToList();
                foreach (var mechcode in taxmechCodeList)
                {
                    var service = new RabbitMqService(mechcode, ProgramHelper.GetPublishedVersion().ToString());
                    listService.Add(service);
                    mqinitServices.Add(service);
                }
                if (listService.Count == 0)
                {
                    listService.Add(mqService);
                }
                return new CompositeService(listService);
            }
            catch (Exception e)
            {
                logger.Error($"Message: {e.Message}{Environment.NewLine}StackTrace: {e.StackTrace}{Environment.NewLine}InnerException: {e.InnerException?.ToString()}");
            }

            return null;
        }

        /// <summary>
        /// Shows the running state. When AppConfigHelper.Protocol is "http" in any case, a
        /// SendReturnMsgByHttp is created and its Do method called. An existing instance is kept
        /// until IndicateStoppedService stops and clears it, so repeated calls create only one.
        /// </summary>
        public void IndicateRunningService()
        {
            SetStatus("服务已启动");
            main.IsBusyService = false;
            string protocol = AppConfigHelper.GetInstance().Protocol;
            logger.Info("IndicateRunningService SendReturnMsgByHttp Protocol:" + protocol);
            if (!string.IsNullOrEmpty(protocol) && "http".Equals(protocol.ToLower()))
            {
                if (sendReturnByHttp == null)
                {
                    sendReturnByHttp = new SendReturnMsgByHttp();
                    sendReturnByHttp.Do();
                }
            }
        }
        public SendReturnMsgByHttp sendReturnByHttp;
        /// <summary>
        /// Final step of a successful StartService. The ServiceStatus gate is opened first so the
        /// ProcessMessage loop can dispatch queued commands. Then the per-equipment receivers
        /// start, PrivateApi is told CONNECTED, the hooks get OnServiceWorking, and the
        /// invoice-apply view is brought to the front. When the enable setting KillBw is "Y" in any
        /// case, DeviceInfo.DeleteBwkp runs on the saved soft folder.
        /// </summary>
        public void CompleteService()
        {
            MessageListener.ServiceStatus.Set();
            // mqinitServices holds the receivers of this run only: ResetMQService clears it.
            foreach (var item in mqinitServices)
            {
                item.startRecvMsg();

            }
            PrivateApi.SendMechStatus(PrivateApi.CONNECTED);//启动成功10
            compositeHooks.OnServiceWorking(LifeCycleArgs.Empty);
            IndicateRunningService();
            main.BringInvoiceApplyToFront();
            if (AppConfigHelper.GetInstance().GetEnableSettings().KillBw.Equals("Y", StringComparison.CurrentCultureIgnoreCase))
            {
                DeviceInfo.DeleteBwkp(AppConfigHelper.GetInstance().Setting.SoftFolder);
            }
        }

        /// <summary>
        /// Subscribed to _IMService.OnServiceReady by DoStartService; for real-time clients it runs
        /// TokenMonitor.DoCheck.
        /// </summary>
        public void _IMService_OnServiceReady()
        {
            if (PrivateApi.IsRealTimeClient())
            {
                TokenMonitor.DoCheck();
            }
        }

        /// <summary>
        /// Returns a new MonitorService, or null if its constructor throws; DoStartService stops
        /// the start on null.
        /// </summary>
        public MonitorService ResetMonitorService()
        {
            try
            {
                logger.Info("重启监控服务");
                return new MonitorService();
            }
            catch (Exception e)
            {
                logger.Error($"启动监控服务Message: {e.Message}{Environment.NewLine}StackTrace: {e.StackTrace}{Environment.NewLine}InnerException: {e.InnerException?.ToString()}");
            }

            return null;
        }

        public void FreezeTaxInfoPanel()
        {
            TaxInfoEnable = false;
        }
        /// <summary>
        /// A station with BRZ but not BKP skips the device check. Otherwise a device name other
        /// than "BW", "HX" or "UKEY" fails, and so does an empty equipment selection. Each failure
        /// sets the status and shows a modal dialog.
        /// </summary>
        private bool CheckBeforeStartService()
        {
            bool isBranchConfig = !BKP && BRZ; ;//请求税号信息
            if (!isBranchConfig && isUnknownDevice())
            {
                SetStatus("无法检测到税控盘");
                DialogHelper.ShowOK("无法检测到税控盘", "服务检查");
                return false;
            }
            if (SelectedTaxmeches.Count == 0)
            {
                SetStatus("没有选择税控设备，请选择至少一个税控设备");
                DialogHelper.ShowOK("没有选择税控设备，请选择至少一个税控设备", "服务检查");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passing true locks the tax-info panel and turns on IsBusyService and RepairEnable in the
        /// main view model; passing false does the reverse. Failure paths pass CHECK_FAILED.
        /// </summary>
        private void ResetUiWhenServiceChange(bool success)
        {
            TaxInfoEnable = !success;
            main.IsBusyService = success;
            main.RepairEnable = success;
        }
        /// <summary>
        /// 检查sockeio是否被原先绑定的电脑连接
        /// </summary>
        private void IsConnectSocket()
        {
            // Builds one AssisConn per selected Taxmech, each with the selected station's Nsrsbh,
            // and asks PrivateApi.ExistConn whether another computer already holds the connection.
            // If so it throws with that computer's ip. The exception leaves DoStartService and
            // reaches the fault branch of StartService's last continuation, which shows the
            // message.
            List<AssisConn> list = new List<AssisConn>();
            string ip;
            foreach (var taxmech in SelectedTaxmeches)
            {
                AssisConn assisConn = new AssisConn();
                assisConn.nsrsbh = SelectedBiStation.Nsrsbh;
                assisConn.taxMechCode = taxmech.Mechcode;
                list.Add(assisConn);
            }
            if (PrivateApi.ExistConn(list, out ip))
            {
                throw new Exception("当前助手已被" + ip + "电脑连接");
            }
        }

        /// <summary>
        /// Compares the name from YYDeviceInfo.GetDeviceName with the three recognized names; any
        /// other value, including null or empty, counts as unknown.
        /// </summary>
        public bool isUnknownDevice()
        {
            var deviceName = YYDeviceInfo.GetDeviceName();
            return deviceName != "BW" && deviceName != "HX" && deviceName != "UKEY";
        }

        /// <summary>
        /// Builds and starts the services for one run and returns whether the message channel came
        /// up; StartService calls CompleteService only after this returns true. The order is checks
        /// and the paper-invoice warning, then device init, then the services. The monitor starts
        /// last, and only after the message channel succeeds.
        /// </summary>
        public virtual bool DoStartService()
        {
            var taxmeches = SelectedTaxmeches.ToList();
            if (!CheckBeforeStartService())
            {
                ResetUiWhenServiceChange(CHECK_FAILED);
                IndicateStoppedService();
                return CHECK_FAILED;
            }
            // May show a modal print warning through UICaller before the services are built.
            CheckLastPaperInioceStatus();
            AppendLogContext();
            logger.Info("开始开启服务");

            bool isBranchConfig = !BKP && BRZ;//请求税号信息
            // Returning here skips IndicateStoppedService. StartService's last continuation sees
            // the false result, reports the equipment as UNCONNECTED and stops.
            if (!isBranchConfig && !InitDevice())
            {
                return CHECK_FAILED;
            }

            // Every service object is rebuilt on each start and _services starts empty, so
            // IndicateStoppedService stops what this run adds.
            _MQService = ResetMQService();
            _IMService = ResetIMService();
            _OutPutIMService = ResetOutPutIMService();
            _monitorService = ResetMonitorService();
            _services = new List<IService>();

            // A null from ResetMQService or ResetMonitorService ends the start here.
            if (_MQService == null || _monitorService == null)
            {
                IndicateStoppedService();
                return CHECK_FAILED;
            }

            bool mqOrIMSuccess = false;
            // UseSocketIo is fetched once from PrivateApi.GetCommuType for the station's Nsrsbh
            // and cached in AppConfigHelper. "N" selects the per-equipment MQ service; any other
            // value takes the socket path through the output IM service.
            if (string.IsNullOrEmpty(AppConfigHelper.GetInstance().UseSocketIo))
            {
                AppConfigHelper.GetInstance().UseSocketIo = PrivateApi.GetCommuType(SelectedBiStation.Nsrsbh);
            }
            if (AppConfigHelper.GetInstance().UseSocketIo == "N")
            {
                mqOrIMSuccess = _MQService.Start();
                _services.Add(_MQService);

            }
            else
            {
                // IsConnectSocket throws when another computer holds the connection, so nothing on
                // the socket path starts in that case.
                IsConnectSocket();
                _services.Add(_OutPutIMService);
                mqOrIMSuccess = _OutPutIMService.Start();
            }


            // Added to _services so IndicateStoppedService stops it with the rest.
            _fileListenerService.Start();
            _services.Add(_fileListenerService);

            // The IM service runs only for real-time clients whose saved setting has bRZ set.
            if (PrivateApi.IsRealTimeClient() && AppConfigHelper.GetInstance().Setting.bRZ)
            {
                _IMService.Start();

                _IMService.OnServiceReady += _IMService_OnServiceReady;

                _services.Add(_IMService);
            }


            ResetUiWhenServiceChange(mqOrIMSuccess);
            main.RepairEnable = mqOrIMSuccess;
            // On failure the dialog shows the first entry of _MQService.ErrorMsg when there is
            // one, and a generic message about the MQ server otherwise.
            if (!mqOrIMSuccess)
            {
                if (_MQService.ErrorMsg != null && _MQService.ErrorMsg.Count > 0)
                {
                    DialogHelper.ShowOK("启动服务失败，" + _MQService.ErrorMsg[0], "提示");
                }
                else
                {
                    DialogHelper.ShowOK("无法启动服务，请检测mq服务器是否可连接", "提示");
                }

                IndicateStoppedService();
                return CHECK_FAILED;
            }

            // Its repairMonitor's PropertyChanged triggers OnTimerDataRepair; each successful
            // start subscribes on a new MonitorService instance.
            _monitorService.Start();
            _services.Add(_monitorService);

            _monitorService.repairMonitor.PropertyChanged += OnTimerDataRepair;


            return true;
        }

        /// <summary>
        /// Only a change of the "Repair" property runs DataRepair.DoRepair, on the thread that
        /// raised PropertyChanged.
        /// </summary>
        private void OnTimerDataRepair(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Repair")
            {
                logger.Info("定时数据修复");
                DataRepair.DoRepair();
            }
        }
        /// <summary>
        /// Only shows the stopping state and locks the tax-info panel; the stopping itself is done
        /// by StopService and IndicateStoppedService.
        /// </summary>
        public void IndicateStopService()
        {
            SetStatus("正在停止服务...");
            main.IsBusyService = true;
            FreezeTaxInfoPanel();
        }

        /// <summary>
        /// Returns null after logging when construction throws.
        /// </summary>
        public InstantMessageService ResetIMService()
        {
            try
            {
                logger.Info("生成实时消息服务");
                return new InstantMessageService();
            }
            catch (Exception e)
            {
                logger.Error($"生成实时消息服务出现异常：Message: {e.Message}{Environment.NewLine}StackTrace: {e.StackTrace}{Environment.NewLine}InnerException: {e.InnerException?.ToString()}");
            }

            return null;

        }
        /// <summary>
        /// Builds one OutPutInstantMessageService per selected Taxmech code inside a
        /// CompositeService. An empty selection sets the status and throws; the catch logs it and
        /// returns null.
        /// </summary>
        public CompositeService ResetOutPutIMService()
        {
            try
            {
                logger.Info("生成实时消息服务");
                IList<IService> listService = new List<IService>();
                if (SelectedTaxmeches.Count == 0)
                {
                    SetStatus("选择的税控设备数量为空，请重新选择");
                    throw new Exception("选择的税控设备数量为空，请重新选择");
                }
                var taxmechCodeList = SelectedTaxmeches.Select(x => x.Mechcode).ToList();
                foreach (var mechcode in taxmechCodeList)
                {
                    var outputService = new OutPutInstantMessageService(mechcode);
                    listService.Add(outputService);
                }
                return new CompositeService(listService);
            }
            catch (Exception e)
            {
                logger.Error($"生成实时消息服务出现异常：Message: {e.Message}{Environment.NewLine}StackTrace: {e.StackTrace}{Environment.NewLine}InnerException: {e.InnerException?.ToString()}");
            }

            return null;

        }
        /// <summary>
        /// Copies the configured billing stations into BillstationSource. The objects are shared
        /// with AppConfigHelper, so removing Taxmeches whose Invoicetype is 31, 32, 33 or 34
        /// changes them there too. The station whose Stationcode matches the saved BillstationCode
        /// is selected, else the first one. Any exception, including the one raised when no
        /// stations exist and SelectedBiStation stays null, shows a dialog and exits the process
        /// with code -1.
        /// </summary>
        public void InitlizeBillingstations()
        {
            try
            {
                BillstationSource.Clear();
                AppConfigHelper.GetInstance().Billingstations.ForEach(x =>
                {
                    BillstationSource.Add(x);
                });
                foreach (var item in BillstationSource)
                {
                    item.Taxmeches.RemoveAll(u => u.Invoicetype == 31 || u.Invoicetype == 32 || u.Invoicetype == 33 || u.Invoicetype == 34);
                }
                var setting = AppConfigHelper.GetInstance().Setting;
                SelectedBiStation = BillstationSource.FirstOrDefault(p => p.Stationcode == setting.BillstationCode);
                if (SelectedBiStation == null)
                {
                    SelectedBiStation = BillstationSource.FirstOrDefault();
                }
                // An empty equipment list only warns; initialization continues.
                if (SelectedBiStation.Taxmeches.Count == 0)
                {
                    DialogHelper.ShowOK("税控设备为空", "提示");
                }
            }

            catch (Exception e)
            {
                logger.Info($"InitlizeBillingstations ex:{e.Message + Environment.NewLine}stacktrace:{e.StackTrace + Environment.NewLine}inner ex:{e.InnerException}");
                DialogHelper.ShowOK($"初始化失败：{e.Message}", "提示");
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// 根据配置设置界面
        /// </summary>
        /// <param name="setting"></param>
        public void UpdateUIByConfig(InvoiceSetting setting)
        {
            //管理员
            SelectedCzy = setting.Czy;
            // BZDYT is copied from the saved flag. GetInvoiceSetting writes it back as bZDYT,
            // while SaveSelectedTaxmech reads the saved flag rather than this property.
            BZDYT = setting.bZDYT;
            //打印设置
            InitlizePrintSetting(setting.PrintSetting);
            //开票库
            SoftFolderPath = setting.SoftFolder;


        }

        /// <summary>
        /// 根据选择的开票点更新信息
        /// </summary>
        /// <param name="selectItem"></param>
        public void SwitchInfoByBillStation(Billingstation selectItem)
        {
            // The hooks are told about the switch first, with the station's Nsrsbh as context. The
            // saved equipment is then matched against selectItem. With an empty EquipmentCodeList,
            // the single EquipmentCode is matched. Otherwise each listed code is matched, provided
            // its DisplayName also appears in SelectedBiStation's equipment.
            compositeHooks.OnSwitchBillStation(new LifeCycleArgs() { Context = selectItem.Nsrsbh });
            //税控设备
            var setting = AppConfigHelper.GetInstance().Setting;
            List<Taxmech> selectedTaxmech = new List<Taxmech>();
            // setting was already read above; this check guards the matching on whether a saved
            // setting exists.
            if (AppConfigHelper.GetInstance().Setting != null)
            {
                if (setting.EquipmentCodeList.Count == 0)
                {
                    var taxmech = selectItem.Taxmeches.FirstOrDefault(p => p.Mechcode == setting.EquipmentCode);
                    if (taxmech != null)
                    {
                        selectedTaxmech.Add(taxmech);
                    }
                }
                else
                {

                    var taxmechList = selectItem.Taxmeches.Where(p => setting.EquipmentCodeList.Contains(p.Mechcode)).ToList();
                    // This reads SelectedBiStation, not selectItem. Example: saved codes A and B
                    // with selectItem holding A and C, and A's DisplayName present in
                    // SelectedBiStation, give a selection of A alone.
                    var stationTaxmeches = SelectedBiStation.Taxmeches;
                    foreach (var item in taxmechList)
                    {
                        int count = stationTaxmeches.Where(x => x.DisplayName == item.DisplayName).Count();
                        if (count > 0)
                        {
                            selectedTaxmech.Add(item);
                        }
                    }
                }
            };
            // When nothing matches, the previous SelectedTaxmeches is kept rather than cleared.
            if (selectedTaxmech.Count > 0)
            {
                SelectedTaxmeches = new ObservableCollection<Taxmech>(selectedTaxmech);
            }
        }

        /// <summary>
        /// 获取金税卡上的BW软件版本
        /// </summary>
        /// <returns></returns>
        private string GetBWSoftwareVersion()
        {
            // SoftFolderPath is read on the UI thread through UICaller, and null becomes empty,
            // which makes both paths bare file names checked against the current directory.
            // newskkp.exe is preferred over kp.exe, and the four file-version parts are joined
            // with dots, e.g. 3.0.12.5. When neither file exists the result is empty.
            var softFolderPath = UICaller.Invoke(() =>
            {
                return SoftFolderPath == null ? string.Empty : SoftFolderPath;
            });
            string softPath = Path.Combine(softFolderPath.ToString(), "kp.exe");
            string softNewPath = Path.Combine(softFolderPath.ToString(), "newskkp.exe");
            if (File.Exists(softNewPath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(softNewPath);
                return String.Format("{0}.{1}.{2}.{3}", versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
            }
            if (File.Exists(softPath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(softPath);
                return String.Format("{0}.{1}.{2}.{3}", versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
            }

            return string.Empty;
        }


        /// <summary>
        /// 取注册表
        /// </summary>
        /// <returns></returns>
        private string GetHXSoftwareVersion()
        {
            // Reads the Version value under the App Paths key for fwkp.exe in HKLM; the result is
            // null when the key or the value is absent.
            RegistryKey fwkpRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe");
            if (fwkpRegistry == null) return null;
            string version = fwkpRegistry.GetValue("Version")?.ToString();
            return version;
        }

        /// <summary>
        /// 取注册表
        /// </summary>
        /// <returns></returns>
        private string GetHXSoftwareDBVersion()
        {
            // Same key as GetHXSoftwareVersion, reading the DataBaseVersion value instead.
            RegistryKey fwkpRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe");
            if (fwkpRegistry == null) return null;
            string version = fwkpRegistry.GetValue("DataBaseVersion")?.ToString();
            return version;
        }

        /// <summary>
        /// ComboBoxes added here are changed together by SetPrinterComboBox.
        /// </summary>
        public List<ComboBox> printerComboBoxes = new List<ComboBox>();

        /// <summary>
        /// Services started in the current run, in start order; ServiceDisConnect stops each.
        /// DoStartService replaces the list on every start.
        /// </summary>
        private IList<IService> _services = new List<IService>();
        /// <summary>
        /// Applies the action to each registered ComboBox in turn; the first exception is logged
        /// and the remaining boxes are skipped.
        /// </summary>
        public void SetPrinterComboBox(Action<ComboBox> action)
        {
            try
            {
                foreach (var combox in this.printerComboBoxes)
                {
                    action(combox);
                }
            }
            catch (Exception e)
            {
                logger.Error("设置打印机出错 Message:" + e.Message + " StackTrace:" + e.StackTrace + " InnerException:" + e.InnerException?.ToString());
            }
        }







        /// <summary>
        /// Status text goes to a HandyControl Growl info notification in the panel registered under
        /// the "GrowlPanel" token, not to a bound property.
        /// </summary>
        public void SetStatus(string info)
        {
            HandyControl.Controls.Growl.Info(info, "GrowlPanel");
        }

        /// <summary>
        /// Reads a key=value file with Encoding.Default, skipping blank lines and lines whose
        /// trimmed text starts with ';'. A line without '=', a duplicate key or a missing file
        /// throws, and the catch logs it and returns whatever was read before, possibly an empty
        /// map.
        /// </summary>
        public static Dictionary<string, string> GetMapFile(string path)
        {
            var map = new Dictionary<string, string>();
            try
            {
                using (var sr = new StreamReader(path, Encoding.Default))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(line) && !line.Trim().StartsWith(";"))
                        {
                            // Only the first two parts are used and both are trimmed, so " a =
                            // b=c" maps "a" to "b".
                            string[] keyValue = line.Split('=');
                            map.Add(keyValue[0].Trim(), keyValue[1].Trim());
                        }

                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("读取配置文件失败:Message: " + e.Message + " StackTrace: " + e.StackTrace + " InnerException: " + e.InnerException?.ToString() + map.ToString());
            }
            return map;
        }


        /// <summary>
        /// Builds the TaxCardSetting handed to the tax device from the UI properties and
        /// AppConfigHelper. It throws when SelectedAQJR is null or missing from DicDomains, or when
        /// the stored Port is not an integer, for example the unset port left by a failed area
        /// lookup. An empty BWServerPort means 80.
        /// </summary>
        public TaxCardSetting CreateSetting()
        {
            TaxCardSetting setting = new TaxCardSetting();
            setting.directory = SoftFolderPath;
            setting.password = AppConfigHelper.GetInstance().TaxcardPwd.TaxPWD;
            setting.certPassword = AppConfigHelper.GetInstance().TaxcardPwd.CaPassword;
            setting.czy = "管理员";
            //服务器配置
            var domainWithProtocol = AppConfigHelper.GetInstance().DicDomains[SelectedAQJR].Split(':');
            setting.ipAddress = AppConfigHelper.GetInstance().Domain;
            setting.port = int.Parse(AppConfigHelper.GetInstance().Port);
            setting.servicePath = ServicePath;
            setting.PTPrinterConfig.PrinterName = SelectedPT;
            setting.ZPPrinterConfig.PrinterName = SelectedZP;
            setting.JDCPrinterConfig.PrinterName = SelectedJDC;
            setting.ESCPrinterConfig.PrinterName = SelectedESC;
            setting.ZPQDrinterConfig.PrinterName = SelectedZPQD;
            setting.PTQDrinterConfig.PrinterName = SelectedPTQD;
            setting.JSPrinterConfig.PrinterName = SelectedJP;
            // Margin text is parsed with the current culture, and null or empty means 0. Example:
            // "" becomes 0f and "2.5" becomes 2.5f where '.' is the decimal separator; text such
            // as "abc" throws FormatException.
            setting.JSPrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginJS) ? "0" : LeftMarginJS);
            setting.JSPrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginJS) ? "0" : TopMarginJS);
            setting.bVertical = bVertical;
            setting.PTPrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginPT) ? "0" : LeftMarginPT);
            setting.PTPrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(topMarginPT) ? "0" : topMarginPT);
            setting.ZPPrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(leftMarginZP) ? "0" : leftMarginZP);
            setting.ZPPrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginZP) ? "0" : TopMarginZP);
            setting.JDCPrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginJDC) ? "0" : TopMarginJDC);
            setting.JDCPrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginJDC) ? "0" : LeftMarginJDC);
            setting.ESCPrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginESC) ? "0" : TopMarginESC);
            setting.ESCPrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginESC) ? "0" : LeftMarginESC);
            setting.ZPQDrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginZPQD) ? "0" : LeftMarginZPQD);
            setting.ZPQDrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginZPQD) ? "0" : TopMarginZPQD);
            setting.PTQDrinterConfig.LeftMargin = float.Parse(string.IsNullOrEmpty(LeftMarginPTQD) ? "0" : LeftMarginPTQD);
            setting.PTQDrinterConfig.TopMargin = float.Parse(string.IsNullOrEmpty(TopMarginPTQD) ? "0" : TopMarginPTQD);
            setting.zcm = AppConfigHelper.GetInstance().ZCM;
            setting.kpzdbs = TerminalIdentify;
            setting.skyskl = KeyPassword;
            setting.bwServerIP = BWServerIP;
            setting.serverPort = int.Parse(string.IsNullOrEmpty(BWServerPort) ? "80" : BWServerPort);
            setting.ApplyTaxIncluded = AppConfigHelper.GetInstance().GetSettings().ApplyTaxIncluded;
            return setting;
        }



        /// <summary>
        /// Refreshes both paged lists. The pager commands, the RefreshInvoice event and
        /// ChangedInoviceInfoCommand all call this.
        /// </summary>
        public void RefReshData()
        {
            this.RfreshInvoice();
            this.RefreshInvoiceHis();
        }
        /// <summary>
        /// Runs only when printing is enabled in the saved setting. If the last recorded paper
        /// invoice is not marked opened, the current invoice code and number for its type are
        /// fetched. When either is empty it logs and returns without marking, so the check repeats
        /// on the next start. Otherwise the warning is shown modally on the UI thread and the
        /// status is saved as opened, so it appears once. Exceptions are logged, not rethrown.
        /// </summary>
        public void CheckLastPaperInioceStatus()
        {
            try
            {
                if (AppConfigHelper.GetInstance().Setting.PrintSetting.bPrint)
                {
                    var status = DataRepair.GetLastInoiceStatus();
                    if (status != null && status.IsInoiceOpened == false)
                    {
                        // Convert.ToInt32 throws on non-numeric Fplx text, and that lands in the
                        // catch below.
                        var currentFpdmhm = GetCurFpInfoProcessor.GetCurrentFPDMHM(Convert.ToInt32(status.Fplx));
                        if (string.IsNullOrEmpty(currentFpdmhm.InvTypeCode) || string.IsNullOrEmpty(currentFpdmhm.InvNum))
                        {
                            logger.Info("预览当前代码号码失败，未能弹出打印预警提示");
                            return;
                        }
                        UICaller.Invoke(() =>
                        {
                            InviocePrintWarning warning = new InviocePrintWarning(status.Fplx, currentFpdmhm);
                            warning.ShowDialog();
                        });
                        status.IsInoiceOpened = true;
                        DataRepair.SaveInvoiceStatus(status);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error($"CheckLastPaperInioceStatus Message: {ex.Message}{Environment.NewLine}StackTrace: {ex.StackTrace}{Environment.NewLine}InnerException: {ex.InnerException?.ToString()}");
            }
        }

        /// <summary>
        /// Builds a new InvoiceSetting from the UI instead of editing the saved one. Equipment
        /// codes come from the selection, or from the station's first Taxmech when nothing is
        /// selected. A station with no equipment shows a dialog and leaves the list at the new
        /// object's default. Volume info and Data are carried over from the saved Setting, which
        /// must be non-null.
        /// </summary>
        public InvoiceSetting GetInvoiceSetting()
        {
            InvoiceSetting setting = new InvoiceSetting();
            InvoiceSetting set = AppConfigHelper.GetInstance().Setting;
            if (SelectedBiStation != null)
            {
                setting.BillstationCode = SelectedBiStation.Stationcode;
                setting.BillstationName = SelectedBiStation.Name;
                setting.Nsrsbh = SelectedBiStation.Nsrsbh;
                // EquipmentCode is cleared because the list carries the selection;
                // SwitchInfoByBillStation reads EquipmentCode only when the list is empty.
                setting.EquipmentCode = "";
                if (SelectedTaxmeches.Count() > 0)
                {
                    setting.EquipmentCodeList = SelectedTaxmeches.Select(x => x.Mechcode).ToList();
                }
                else
                {
                    var taxmechList = new List<Taxmech>(SelectedBiStation.Taxmeches);
                    if (taxmechList.Count != 0)
                    {
                        setting.EquipmentCodeList = new List<string>() { taxmechList[0].Mechcode };
                    }
                    else
                    {
                        DialogHelper.ShowOK("开票点下没有开票设备!", "提示");
                    }
                }
            }
            setting.SoftFolder = SoftFolderPath;
            setting.ServicePath = ServicePath;
            setting.Czy = SelectedCzy;
            setting.PrintSetting.PrinterName = SelectedPT;
            setting.PrintSetting.PrinterNameJP = SelectedJP;
            setting.PrintSetting.PrinterNameJDC = SelectedJDC;
            setting.PrintSetting.PrinterNameESC = SelectedESC;
            setting.PrintSetting.PrinterNameZP = SelectedZP;
            setting.PrintSetting.PrinterNamePTQD = SelectedPTQD;
            setting.PrintSetting.PrinterNameZPQD = SelectedZPQD;
            setting.bZDYT = BZDYT;
            setting.PrintSetting.bPrint = bPrint;
            setting.PrintSetting.bVertical = bVertical;
            setting.PrintSetting.LMargin = LeftMarginPT;
            setting.PrintSetting.TMargin = TopMarginPT;
            setting.PrintSetting.LMarginZP = LeftMarginZP;
            setting.PrintSetting.TMarginZP = TopMarginZP;
            setting.PrintSetting.TMarginJDC = TopMarginJDC;
            setting.PrintSetting.LMarginJDC = LeftMarginJDC;
            setting.PrintSetting.TMarginESC = TopMarginESC;
            setting.PrintSetting.LMarginESC = LeftMarginESC;
            setting.PrintSetting.TopMarginJS = TopMarginJS;
            setting.PrintSetting.LeftMarginJS = LeftMarginJS;
            setting.PrintSetting.LMarginPTQD = LeftMarginPTQD;
            setting.PrintSetting.TMarginPTQD = TopMarginPTQD;
            setting.PrintSetting.LMarginZPQD = LeftMarginZPQD;
            setting.PrintSetting.TMarginZPQD = TopMarginZPQD;
            setting.bRZ = BRZ;
            // These three have no bindable property here, so they are copied unchanged from the
            // saved setting.
            setting.ptVolumeInfo = set.ptVolumeInfo;
            setting.jpVolumeInfo = set.jpVolumeInfo;
            setting.Data = set.Data;
            return setting;
        }

        /// <summary>
        /// Loads saved print settings into the bindable properties. Margins become text, and a null
        /// margin stays null, which CreateSetting later reads as 0. An empty printer name falls
        /// back to the first installed printer, or to null when PrinterSource is empty.
        /// </summary>
        public void InitlizePrintSetting(PrintSetting printSetting)
        {
            bPrint = printSetting.bPrint;
            bVertical = printSetting.bVertical;
            LeftMarginPT = printSetting.LMargin?.ToString();
            TopMarginPT = printSetting.TMargin?.ToString();
            LeftMarginZP = printSetting.LMarginZP?.ToString();
            TopMarginZP = printSetting.TMarginZP?.ToString();
            TopMarginJDC = printSetting.TMarginJDC?.ToString();
            LeftMarginJDC = printSetting.LMarginJDC?.ToString();
            TopMarginESC = printSetting.TMarginESC?.ToString();
            LeftMarginESC = printSetting.LMarginESC?.ToString();
            LeftMarginJS = printSetting.LeftMarginJS?.ToString();
            TopMarginJS = printSetting.TopMarginJS?.ToString();
            LeftMarginPTQD = printSetting.LMarginPTQD?.ToString();
            TopMarginPTQD = printSetting.TMarginPTQD?.ToString();
            LeftMarginZPQD = printSetting.LMarginZPQD?.ToString();
            TopMarginZPQD = printSetting.TMarginZPQD?.ToString();
            SelectedPT = string.IsNullOrEmpty(printSetting.PrinterName) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterName;
            SelectedPTQD = string.IsNullOrEmpty(printSetting.PrinterNamePTQD) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNamePTQD;
            SelectedZP = string.IsNullOrEmpty(printSetting.PrinterNameZP) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNameZP;
            SelectedZPQD = string.IsNullOrEmpty(printSetting.PrinterNameZPQD) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNameZPQD;
            SelectedJP = string.IsNullOrEmpty(printSetting.PrinterNameJP) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNameJP;
            SelectedJDC = string.IsNullOrEmpty(printSetting.PrinterNameJDC) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNameJDC;
            SelectedESC = string.IsNullOrEmpty(printSetting.PrinterNameESC) ? this.PrinterSource.FirstOrDefault() : printSetting.PrinterNameESC;
        }

        /// <summary>
        /// Records the printer and tax-software versions in LogContext before the services start.
        /// The printer name is read on the UI thread and recorded only when bPrint is set.
        /// </summary>
        public void AppendLogContext()
        {
            UICaller.Invoke(() =>
            {
                if (bPrint)
                {
                    LogContext.Instance.Holder.PrinterName = SelectedPT;
                }
            });

            // The version source follows deviceType, fixed at construction. HX_SKP reads two
            // registry values, BW_SKP reads the file version from the soft folder, and any other
            // type gets a fixed text.
            switch (this.deviceType)
            {
                case SkpDeviceType.HX_SKP:
                    LogContext.Instance.Holder.TaxSoftwareVersion = GetHXSoftwareVersion();
                    LogContext.Instance.Holder.TaxDBVersion = GetHXSoftwareDBVersion();
                    break;
                case SkpDeviceType.BW_SKP:
                    LogContext.Instance.Holder.TaxSoftwareVersion = GetBWSoftwareVersion();
                    break;

                default:
                    LogContext.Instance.Holder.TaxSoftwareVersion = "无法判断税控盘类型";
                    break;
            }
        }
    }


}
