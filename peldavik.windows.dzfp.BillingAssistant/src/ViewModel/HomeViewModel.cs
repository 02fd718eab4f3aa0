/*
 * Acts as the main window's view model: it picks a tax-device settings view model, builds the side
 * menu and tray icon, and switches the pages and tabs the window shows. LoadCommand drives startup
 * on a worker task in this order: device init, ChoseDeviceVM, a queued InitTbi on the UI thread,
 * InitMenu, then an optional service start. cardSetting is shared by nearly every path, as the
 * DataContext of each page and as the target of service, USB and shutdown calls, so it must be set
 * before those run. Messenger tokens, NoticeEventClass events and USB window messages all lead
 * back into NaviMenuByName, the dialogs or the shutdown path.
 */
using CommonServiceLocator;
using Dotnet9WPFControls.Controls;
using Dotnet9WPFControls.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using peldavik.windows.dzfp.Asset;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Business.Receive;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.Components;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Model;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Monitor.monitor;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {

        private readonly static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created and hooked to the window in RegisterUsb, which InitTbi calls once the window
        /// exists.
        /// </summary>
        private UsbDetector usbDetector;

        /// <summary>
        /// 最小化菜单
        /// </summary>
        public TaskbarIcon _tbi;

        /// <summary>
        /// Set once by ChoseDeviceVM from the service locator according to the detected device
        /// name, then handed to each page as its DataContext.
        /// </summary>
        private CardSettingBase _cardSetting;

        public CardSettingBase cardSetting { get => _cardSetting; set
            {
                _cardSetting = value;
                RaisePropertyChanged(() => cardSetting);
            } }

        /// <summary>
        /// Every page is built once, when this view model is constructed, and reused on each
        /// switch, so a page keeps its state between visits.
        /// </summary>
        InvoiceHomeView invoiceHome = new InvoiceHomeView();
        SettingHomeView settingHomeView = new SettingHomeView();
        AuthHomeView authHomeView = new AuthHomeView();
        peldavik.windows.dzfp.BillingAssistant.Views.Components.AuthenticationView authenticationView = new peldavik.windows.dzfp.BillingAssistant.Views.Components.AuthenticationView();
        Views.Components.InvoiceHis invoiceHis = new Views.Components.InvoiceHis();
        peldavik.windows.dzfp.BillingAssistant.Views.Components.InvoiceApply invoiceApply = new peldavik.windows.dzfp.BillingAssistant.Views.Components.InvoiceApply() ;
        PrintLogView printLogView = new PrintLogView();
        StockView stockView = new StockView();


        /// <summary>
        /// Settings pages shown by SwitchSettingPageMethod. The side menu does not reuse these;
        /// NaviMenuByName builds its own instances by reflection.
        /// </summary>
        InvoiceGroup invoiceGroup = new InvoiceGroup();
        PrintGroup printGroup = new PrintGroup();
        TaxStation taxStation = new TaxStation();




        /// <summary>
        /// Content of the top-level area; SwitchPageMethod sets it to one of the three home views.
        /// </summary>
        FrameworkElement _currentPage;
        public FrameworkElement CurrentPage {
            get => _currentPage;
            set
            {
                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        FrameworkElement _currentInvoicePage;
        public FrameworkElement CurrentInvoicePage
        {
            get => _currentInvoicePage;
            set
            {
                _currentInvoicePage = value;
                RaisePropertyChanged(() => CurrentInvoicePage);
            }
        }

        FrameworkElement _currentSettingPage;
        public FrameworkElement CurrentSettingPage
        {
            get => _currentSettingPage;
            set
            {
                _currentSettingPage = value;
                RaisePropertyChanged(() => CurrentSettingPage);
            }
        }

        FrameworkElement _currentAuthPage;
        public FrameworkElement CurrentAuthPage
        {
            get => _currentAuthPage;
            set
            {
                _currentAuthPage = value;
                RaisePropertyChanged(() => CurrentAuthPage);
            }
        }

        /// <summary>
        /// Registering here means the messages and file-status events are handled from construction
        /// on, before LoadCommand has chosen cardSetting.
        /// </summary>
        public HomeViewModel()
        {
            RegisterEvent();
        }

        /// <summary>
        /// 切换大菜单页面
        /// </summary>
        public ICommand SwitchPage => new RelayCommand<string>((type) =>
        {
            // Each read of these command properties builds a new RelayCommand; the string
            // parameter from the view selects the page.
            SwitchPageMethod(type);

        }, false);
        /// <summary>
        /// 切换大菜单页面
        /// </summary>
        public ICommand SwitchInvoicePage => new RelayCommand<string>((type) =>
        {
            SwitchInvoicePageMethod(type);

        }, false);

        /// <summary>
        /// 显示更新菜单
        /// </summary>
        public ICommand UpdateWarnCommand => new RelayCommand<string>((type) =>
        {                      
              // Opens the update warning dialog in the "Root" dialog host; the string parameter is
              // not used.
              DialogHost.ShowHost(new UpdatwWarnDialog(),"Root");

        }, false);

        /// <summary>
        /// 切换大菜单页面
        /// </summary>
        public ICommand SwitchSettingePage => new RelayCommand<string>((type) =>
        {
            SwitchSettingPageMethod(type);
        }, false);

        /// <summary>
        /// 切换大菜单页面
        /// </summary>
        public ICommand SwitchAtuhPage => new RelayCommand<string>((type) =>
        {
            SwitchAuthPageMethod(type);
        }, false);
        /// <summary>
        /// 切换设置页面
        /// </summary>
        /// <param name="type"></param>
        private void SwitchSettingPageMethod(string type)
        {
            // A type with no case leaves the current settings page as it is, but its DataContext
            // is still reassigned below.
            switch (type)
            {
                case "InvoiceGroup":
                    CurrentSettingPage = invoiceGroup;
                    break;
                case "PrintGroup":
                    CurrentSettingPage = printGroup;
                    break;
                case "TaxStation":
                    CurrentSettingPage = taxStation;
                    break;
            }
            // Re-pointing the DataContext on every switch lets a page pick up cardSetting even if
            // it was shown before ChoseDeviceVM ran.
            CurrentSettingPage.DataContext = cardSetting;
        }

        /// <summary>
        /// 切换设置认证页面
        /// </summary>
        /// <param name="type"></param>
        private void SwitchAuthPageMethod(string type)
        {
            // Only "Auth" is recognised; any other value keeps the current auth page.
            if (type == "Auth")
            {
                CurrentAuthPage = authenticationView;
            }
            // The DataContext is assigned even when the page did not change.
            CurrentAuthPage.DataContext = cardSetting;
        }

        private void SwitchInvoicePageMethod(string type)
        {
            // Same selection pattern as the settings pages, but the DataContext is set later
            // through the dispatcher.
            switch (type)
            {
                case "InvoiceApply":
                    CurrentInvoicePage = invoiceApply;
                    break;
                case "InvoiceHis":
                    CurrentInvoicePage = invoiceHis;
                    break;
                case "StockView":
                    CurrentInvoicePage = stockView;
                    break;
                case "PrintLog":
                    CurrentInvoicePage = printLogView;
                    // Returns instead of breaking, so the print log page never gets cardSetting as
                    // its DataContext. NaviMenuByName skips it for the same page.
                    return;
            }
            //修复框架bug,延长绑定时间
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued with BeginInvoke, so it runs after the page change has been handled; an
                // unmatched type re-points the current page's DataContext.
                CurrentInvoicePage.DataContext = cardSetting;
            }));
        }

        /// <summary>
        /// 切换页面
        /// </summary>
        /// <param name="type"></param>
        private void SwitchPageMethod(string type)
        {
            // Keys must match the command parameters from the view exactly, including the spelling
            // "InvocieHomeView"; an unknown key leaves CurrentPage unchanged.
            switch (type)
            {
                case "InvocieHomeView":
                    CurrentPage = invoiceHome;
                    break;
                case "SettingHomeView":
                    CurrentPage = settingHomeView;
                    break;
                case "TaxPageView":
                    CurrentPage = authHomeView;
                    break;
            }
        }

        /// <summary>
        /// 指引列表
        /// </summary>
        public List<GuideInfo> GuideLists => new List<GuideInfo>() { VersionGuide, ChoseNsrGuide, SoftGuide, ServiceGuide };
        /// <summary>
        /// 当前窗体的菜单
        /// </summary>
        public ObservableCollection<MenuItemModel> Menus { get; set; } = new ObservableCollection<MenuItemModel>();

        /// <summary>
        /// Each GuideInfo holds a title, a text, a button caption and two numbers; GuideLists shows
        /// them in the order version, taxpayer, software, service.
        /// </summary>
        public GuideInfo VersionGuide { get; set; } = new("指引", "当前助手连接的税控设备类型", "我知道了", null, 220, 70);
        public GuideInfo ServiceGuide { get; set; } = new("指引", "启动开票服务", "我知道了", null, 220, 70);
        public GuideInfo ChoseNsrGuide { get; set; } = new("指引", "选择与当前盘一致的纳税人信息", "我知道了", null, 220, 70);
        public GuideInfo SoftGuide { get; set; } = new("指引", "选择对应的开票软件安装目录", "我知道了", null, 220, 70);

        /// <summary>
        /// Tabs opened by NaviMenuByName, one per MenuHeader. SelectedMenu picks the visible tab.
        /// </summary>
        public ObservableCollection<MenuItemModel> CurrentOpenMenus { get; set; } = new ObservableCollection<MenuItemModel>();

        MenuItemModel _SelectedMenu;

        /// <summary>
        /// Started in InitTbi and stopped in CloseCommand.
        /// </summary>
        private peldavik.windows.dzfp.Monitor.monitor.UpdateMonitor updateMonitor = new peldavik.windows.dzfp.Monitor.monitor.UpdateMonitor();

        public MenuItemModel SelectedMenu { get => _SelectedMenu; set { _SelectedMenu = value; RaisePropertyChanged(() => SelectedMenu); } }
        /// <summary>
        /// Bound to the service toggle. ServiceChangeCommand reads it to decide whether to start or
        /// stop, and a device removal clears it.
        /// </summary>
        bool _IsServiceChecked;
        public bool IsServiceChecked { get => _IsServiceChecked; set { 
                _IsServiceChecked = value; 
                RaisePropertyChanged(() => IsServiceChecked);
            } }
        /// <summary>
        /// Starts true, so the service toggle is usable until something disables it.
        /// </summary>
        bool _IsServiceEnable  = true;

        public bool IsServiceEnable { get => _IsServiceEnable; set { 
                _IsServiceEnable = value; 
                RaisePropertyChanged(() => IsServiceEnable); 
            } }
        bool _UpdateWarnVis;
        public bool UpdateWarnVis
        {
            get => _UpdateWarnVis;
            set
            {
                _UpdateWarnVis = value;
                RaisePropertyChanged(() => UpdateWarnVis);
            }
        }
        bool _InvocieHomeChecked;

        public bool InvocieHomeChecked
        {
            get => _InvocieHomeChecked;
            set
            {
                _InvocieHomeChecked = value;
                RaisePropertyChanged(() => InvocieHomeChecked);
            }
        }
        bool _IsLoading;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool IsLoading { get => _IsLoading; set { _IsLoading = value; RaisePropertyChanged(() => IsLoading); } }
        /// <summary>
        /// 是否显示立即修复
        /// </summary>
        bool _RepairEnable;

        public bool RepairEnable { get => _RepairEnable; set { 
                _RepairEnable = value; 
                RaisePropertyChanged(() => RepairEnable);
            } }
        /// <summary>
        /// 正在关闭服务
        /// </summary>
        bool _IsBusyService;
        /// <summary>
        /// 是否在关闭服务
        /// </summary>
        public bool IsBusyService { get => _IsBusyService; set { 
            
                _IsBusyService = value; 
                RaisePropertyChanged(() => IsBusyService);
            }
        }
        bool _ProgressVis;
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool ProgressVis { get => _ProgressVis; set { 
                _ProgressVis = value; 
                RaisePropertyChanged(() => ProgressVis);
            } }
        double _ProgressValue;
        /// <summary>
        /// 进度
        /// </summary>

        public double ProgressValue { get => _ProgressValue; set {
                _ProgressValue = value;
                RaisePropertyChanged(() => ProgressValue);
            } }

        public void BringInvoiceApplyToFront()
        {
            // Sets the home toggle first so the menu shows the same page as the content, then
            // moves to the invoice home and its apply page.
            InvocieHomeChecked = true;
            SwitchPageMethod("InvocieHomeView");
            SwitchInvoicePageMethod("InvoiceApply");
        }

        /// <summary>
        /// Before the program ends: the card's services stop and the platform hears that its
        /// devices stopped (20).
        /// </summary>
        private void StopServicesBeforeExit()
        {
            // Does nothing until ChoseDeviceVM has assigned a card view model.
            if (cardSetting != null)
            {
                cardSetting.ServiceDisConnect();
                GatherEinvoice.PrivateApi.SendMechStatus(GatherEinvoice.PrivateApi.UNCONNECTED);
            }
        }

        public void BringTaxInfoSettingToFront()
        {
            NaviMenuByName("开票点设置");
        }

        public void ChangeDBFileSatus(string percent)
        {
            // Checked because file-status events may still arrive while the application is
            // shutting down.
            if (Application.Current != null)
            {

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressVis = true;
                    // percent must be numeric text in the current culture, for example "45.5"
                    // gives ProgressValue 45.5; HidenFileProgeess hides the bar again.
                    ProgressValue = double.Parse(percent);
                }));
            }
        }

        /// <summary>
        /// 根据导航按钮文字，找到菜单并选中
        /// </summary>
        /// <param name="name"></param>
        public void NaviMenuByName(string name)
        {
            // Invoke is synchronous, so a caller on a worker thread waits until the tab has been
            // opened or selected.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MenuItemModel targetMenu = null;
                // Only second-level children are searched, so root headers such as "开票查询" never
                // match. If two children share a header, the last one wins.
                foreach (MenuItemModel root in Menus)
                {
                    foreach (MenuItemModel kid in root.Children)
                    {
                        if (kid.MenuHeader == name)
                        {
                            targetMenu = kid;
                        }
                    }
                }
                // A match without a TargetViewName is ignored; every child built in InitMenu has
                // one.
                if (targetMenu != null && targetMenu.TargetViewName != null)
                {

                    // Tabs are keyed by header, so opening the same menu twice only selects the
                    // existing tab.
                    if (!CurrentOpenMenus.Any(x => x.MenuHeader == targetMenu.MenuHeader))
                    {
                        // The view is built on first use and cached on the menu model, so a tab
                        // that is closed and reopened keeps its instance.
                        if (targetMenu.TargetView == null)
                        {
                            // The name is joined to the Components namespace, for example "已开票"
                            // has TargetViewName "InvoiceHis", which gives
                            // Views.Components.InvoiceHis. The true flag lets a non-public
                            // constructor be used.
                            var type = Type.GetType($"peldavik.windows.dzfp.BillingAssistant.Views.Components.{targetMenu.TargetViewName}");
                            targetMenu.TargetView = Activator.CreateInstance(type, true) as ContentControl;
                            // The print log view keeps its own DataContext, matching the
                            // "PrintLog" branch in SwitchInvoicePageMethod.
                            if (!name.Contains("打印日志"))
                            {
                                targetMenu.TargetView.DataContext = cardSetting;
                            }
                        }
                        CurrentOpenMenus.Add(targetMenu);
                    }
                    // Runs for both new and already open tabs, so navigation always brings the
                    // target to the front.
                    SelectedMenu = targetMenu;

                }


            }));
        }

        private void InitTbi(Window window)
        {
            //最小化状态双击打开旧窗口
            var showWindowCommand = new RelayCommand(() =>
            {
                // Setting Normal before Show and Activate restores a window that was minimized or
                // hidden to the tray.
                window.WindowState = WindowState.Normal;
                window.Show();
                window.Activate();
            }, true);
            var InvoicedApply_Menu = new MenuItem();
            InvoicedApply_Menu.Header = "未开票";
            // The tray items call NaviMenuByName with the same headers that InitMenu uses, so the
            // two must match.
            InvoicedApply_Menu.Command = new RelayCommand<Object>((a) =>
            {
                NaviMenuByName("未开票");
            }, true);
            var InvoicedList_Menu = new MenuItem();
            InvoicedList_Menu.Header = "已开票";
            InvoicedList_Menu.Command = new RelayCommand(() =>
            {
                NaviMenuByName("已开票");
            }, true);
            var TaxInfo_Menu = new MenuItem();
            TaxInfo_Menu.Header = "税控信息";
            TaxInfo_Menu.Command = new RelayCommand(() =>
            {
                NaviMenuByName("开票点设置");
            }, true);


            var minimize_Menu = new MenuItem();
            minimize_Menu.Header = "最小化";
            minimize_Menu.Command = new RelayCommand(() =>
            {
                window.WindowState = WindowState.Minimized;
            }, true);
            var exit_Menu = new MenuItem();
            exit_Menu.Header = "退出";
            exit_Menu.Command = new RelayCommand(() =>
            {
                // Environment.Exit ends the process even though the tray icon and worker tasks are
                // still alive, so the services are stopped first.
                StopServicesBeforeExit();
                // Close runs before Environment.Exit so the window gets its normal closing path
                // before the process ends.
                window.Close();
                Environment.Exit(0);
            }, true);

            // The separator sets Exit apart from the navigation and minimize items.
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Items.Add(InvoicedApply_Menu);
            contextMenu.Items.Add(InvoicedList_Menu);
            contextMenu.Items.Add(TaxInfo_Menu);
            contextMenu.Items.Add(minimize_Menu);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(exit_Menu);



            // 初始化托盘
            _tbi = new TaskbarIcon
            {
                ToolTipText = $"云帆开票助手",
                Icon = Properties.Resources.LOGO,
                ContextMenu = contextMenu,
                LeftClickCommand = showWindowCommand,
                DoubleClickCommand = showWindowCommand
            };
            // Tray balloons and the update flag are fed by static NoticeEventClass events. InitTbi
            // is not guarded against a second call, and each call would add another handler.
            NoticeEventClass.ShowPopMsg += ShowPopMsg;
            //Update警告
            NoticeEventClass.WarinUpdateMsg += UpdateWarnMsg;
            // The monitor checks at once, so it starts once its warning has a subscriber.
            /*开启更新监控*/
            updateMonitor.Start();
            // This needs the window handle, so it only works once the window has been created,
            // which holds when LoadCommand runs on Load.
            RegisterUsb(window);



        }



        public void UpdateWarnMsg(string title, bool isVis)
        {
            // The event may be raised off the UI thread, so the bound flag is set through the
            // dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {



                try
                {
                    UpdateWarnVis = isVis;
                }
                catch (Exception ex)
                {
                    logger.Error($"ShowPopMsg Error:{ex.Message}");
                }





            }));
        }

        /// <summary>
        /// Static, so every instance of this view model shares it; it keeps device notifications
        /// from being handled at the same time.
        /// </summary>
        static object _lock = new object();

        private void RegisterUsb(Window window)
        {
            // The detector raises StateChanged from the window messages the hook below passes to
            // it.
            usbDetector = new UsbDetector();
            usbDetector.StateChanged += usbDetector_StateChanged;
            //监听Windows消息
            WindowInteropHelper helper = new WindowInteropHelper(window);
            // HwndSource exposes the window's message loop, so the detector's HwndHandler sees the
            // device-change messages.
            HwndSource src = HwndSource.FromHwnd(helper.Handle);
            src.AddHook(usbDetector.HwndHandler);
            //注册设备
            usbDetector.RegisterDeviceNotification(helper.Handle, "53f56307-b6bf-11d0-94f2-00a0c91efb8b");

        }

        private void usbDetector_StateChanged(UsbChangedEventArgs e)
        {
            // All three branches call into cardSetting, which must already be set when a device
            // event arrives.
            lock (_lock)
            {
                // USB activity that is still in the detecting state only updates the card view
                // model's indicator.
                if (e.DeviceType == SkpDeviceType.Usb && e.Behavior == DeviceBehavior.Detecting) //插入硬盘时   
                {
                    cardSetting.IndicateDetectingUsb();
                }
                else if (e.Behavior == DeviceBehavior.RemoveComplete && e.DeviceType != SkpDeviceType.Usb)
                {
                    // A removal that is not a plain USB device is handled as the tax device
                    // leaving, and the assistant shuts down.
                    cardSetting.IndicateDeviceLeave();
                    if (IsServiceChecked)
                    {
                        IsServiceChecked = false;
                    }
                    // The dialog comes before the exit, so the user sees the reason before the
                    // process ends.
                    DialogHelper.ShowOK("检测到税控盘已拔出，将退出发票助手。请插好税控盘后，重新打开发票助手。", "提示");
                    logger.Info("检测到税控盘已拔出，将退出发票助手。请插好税控盘后，重新打开发票助手。");
                    StopServicesBeforeExit();
                    // Exits right away with code 0, after the services are stopped and the
                    // platform is told the device is unconnected.
                    Environment.Exit(0);


                }
                else if (e.Behavior == DeviceBehavior.Arrival)
                {
                    // Any arrival, USB or not, reaches this branch, because the detecting case
                    // above only catches USB in the detecting state.
                    cardSetting.IndicateDeviceArrive();
                }
            }
        }

        /// <summary>
        /// 弹窗
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        private void ShowPopMsg(string msg, string title)
        {
            // Marshalled to the UI thread because the tray icon is a UI object; a failure to show
            // the balloon is logged rather than thrown.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {



                try
                {
                    _tbi.ShowBalloonTip(title, msg, BalloonIcon.Info);
                }
                catch (Exception ex)
                {
                    logger.Error($"ShowPopMsg Error:{ex.Message}");
                }





            }));
        }

        /// <summary>
        /// 注册开移窗口的Message
        /// </summary>
        private void RegisterEvent()
        {
            // The "NaviView" payload is the menu header itself; the other two tokens ignore their
            // payload and open a fixed menu.
            Messenger.Default.Register<string>(this, "NaviView", (targetView) =>
            {
                NaviMenuByName(targetView);
            });
            Messenger.Default.Register<string>(this, "NaviToFail", (targetView) =>
            {
                NaviMenuByName("未开票");
            });
            Messenger.Default.Register<string>(this, "PrintLog", (targetView) =>
            {
                NaviMenuByName("打印日志");
            });
            // Print requests come in as InvoiceApply objects on the "PrintList" token.
            Messenger.Default.Register<peldavik.windows.dzfp.Contract.Models.InvoiceApply>(this, "PrintList", (apply) =>
            {
                // The work runs synchronously on the UI thread because it builds and shows a view.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    object lockedObj = ReceiveMsgFactory.lockPrintjob;//此类在业务类库中
                    bool lockWasTaken = false;
                    try
                    {
                        // TryEnter without a timeout returns at once, so a busy lock cancels this
                        // print instead of waiting. The lock object is shared with the business
                        // library's print handling.
                        lockWasTaken = System.Threading.Monitor.TryEnter(lockedObj);//尝试获取锁
                        if (lockWasTaken)
                        {

                            // The print view comes with its own view model, which is given the
                            // apply before the view is shown.
                            BatchPrintView batchPrintView = new BatchPrintView();

                            (batchPrintView.DataContext as BatchPrintViewModel).PrintPaperList(apply);

                            DialogHost.ShowHost(batchPrintView, "Root");
                        }
                        else
                        {
                            // The tip is logged with the serial number and shown as a tray balloon
                            // through NoticeEventClass.
                            var tipMsg = "存在其他打印任务，本次打印取消";
                            logger.Info(apply.Fpqqlsh + ":" + tipMsg);
                            NoticeEventClass.ShowPopMsg(tipMsg, "提示");
                        }
                        // This line runs whether the print was shown or cancelled for a busy lock.
                        logger.Info("发票批量完成。流水号：{0}", apply.Fpqqlsh);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"PrintList Message: {ex.Message} StackTrace: {ex.StackTrace} InnerException: {ex.InnerException}");
                    }
                    finally
                    {
                        // Only release the lock if it was taken
                        if (lockWasTaken)
                        {
                            // Calling Exit without holding the lock would throw
                            // SynchronizationLockException, hence the lockWasTaken check.
                            System.Threading.Monitor.Exit(lockedObj);
                        }
                    }
                }));
            });


            // Database file initialisation reports progress through these events; the close event
            // hides the bar.
            NoticeEventClass.FileInitlizeStatus += ChangeDBFileSatus;
            NoticeEventClass.FileCloseStatus += HidenFileProgeess;
        }

        public void HidenFileProgeess()
        {
            ProgressVis = false;
        }

        private void ChoseDeviceVM()
        {
            // Upper-casing makes the match case-insensitive, so "hx" selects the HX case.
            var deviceName = Hxzt.YYDeviceInfo.GetDeviceName().ToUpper();
            switch (deviceName)
            {
                case ("HX"):
                    {
                        cardSetting = ServiceLocator.Current.GetInstance<HXSettingCardViewModel>();
                        break;
                    }
                case ("BW"):
                    {
                        cardSetting = ServiceLocator.Current.GetInstance<BwServerSettingCardViewModel>();
                        break;
                    }
                case ("UKEY"):
                    {
                        cardSetting = ServiceLocator.Current.GetInstance<UkeySettingCardViewModel>();
                        break;
                    }
                // The KEY variants reuse the view models of their base devices, HXKEY with HX and
                // BWKEY with BW.
                case ("HXKEY"):
                    {
                        cardSetting = ServiceLocator.Current.GetInstance<HXSettingCardViewModel>();
                        break;
                    }
                case ("BWKEY"):
                    {
                        cardSetting = ServiceLocator.Current.GetInstance<BwServerSettingCardViewModel>();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void InitFirstPage()
        {
            // Startup shows the settings home first, with invoice history, the invoice-group
            // settings and authentication preselected as the inner pages.
            SwitchPageMethod("SettingHomeView");
            CurrentInvoicePage = invoiceHis;
            CurrentInvoicePage.DataContext = cardSetting;
            CurrentSettingPage = invoiceGroup;
            CurrentSettingPage.DataContext = cardSetting;
            CurrentAuthPage = authenticationView;
            CurrentAuthPage.DataContext = cardSetting;
        }

        public void InitMenu()
        {

            // Roots have no TargetViewName, so only their children open tabs through
            // NaviMenuByName.
            MenuItemModel XtMenu = new();
            XtMenu.MenuHeader = "初始化设置";
            XtMenu.MenuIcon = "\ue62c";

            MenuItemModel TaxMenu = new();
            TaxMenu.MenuHeader = "开票点设置";
            TaxMenu.MenuIcon = "\ue647";
            // Each TargetViewName must equal a class name in Views.Components, which
            // NaviMenuByName resolves by reflection.
            TaxMenu.TargetViewName = "InvoiceGroup";

            MenuItemModel SbMenu = new();
            SbMenu.MenuHeader = "打印机设置";
            SbMenu.MenuIcon = "\ue9bd";
            SbMenu.TargetViewName = "PrintGroup";

            MenuItemModel NetworkMenu = new();
            NetworkMenu.MenuHeader = "税局地址设置";
            NetworkMenu.MenuIcon = "\ue615";
            NetworkMenu.TargetViewName = "TaxStation";

            XtMenu.Children.Add(TaxMenu);
            XtMenu.Children.Add(SbMenu);
            XtMenu.Children.Add(NetworkMenu);




            // The headers here are the names used by the tray menu, the Messenger handlers and
            // BringTaxInfoSettingToFront.
            MenuItemModel Kpcx = new();
            Kpcx.MenuHeader = "开票查询";
            Kpcx.MenuIcon = "\ue60a";


            MenuItemModel kplb = new();
            kplb.MenuHeader = "已开票";
            kplb.MenuIcon = "\ue674";
            kplb.TargetViewName = "InvoiceHis";

            MenuItemModel dkd = new();
            dkd.MenuHeader = "未开票";
            dkd.MenuIcon = "\ue676";
            dkd.TargetViewName = "InvoiceApply";

            MenuItemModel kccx = new();
            kccx.MenuHeader = "库存查询";
            kccx.MenuIcon = "\ue613";
            kccx.TargetViewName = "StockView";

            MenuItemModel kpsj = new();
            kpsj.MenuHeader = "数据展示";
            kpsj.MenuIcon = "\ue638";
            kpsj.TargetViewName = "ChartView";

            MenuItemModel dyrz = new();
            dyrz.MenuHeader = "打印日志";
            dyrz.MenuIcon = "\ue660";
            dyrz.TargetViewName = "PrintLogView";

            Kpcx.Children.Add(kplb);
            Kpcx.Children.Add(dkd);
            Kpcx.Children.Add(kccx);
            Kpcx.Children.Add(kpsj);
            Kpcx.Children.Add(dyrz);

            MenuItemModel taxconfig = new();
            taxconfig.MenuHeader = "税盘设置";
            taxconfig.MenuIcon = "\ue626";

            MenuItemModel xpsz = new();
            xpsz.MenuHeader = "税盘时钟";
            xpsz.MenuIcon = "\ue64f";
            xpsz.TargetViewName = "ClockView";

            MenuItemModel authview = new();
            authview.MenuHeader = "认证税盘状态连接";
            authview.MenuIcon = "\ue6c0";
            authview.TargetViewName = "AuthenticationView";
            taxconfig.Children.Add(authview);

            // Menus is a bound ObservableCollection, so it is filled on the UI thread.
            // InitFirstPage runs there too, because it assigns page properties and DataContexts.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Menus.Add(XtMenu);
                Menus.Add(Kpcx);
                Menus.Add(taxconfig);
                // Runs after ChoseDeviceVM in LoadCommand, so the pages get the chosen
                // cardSetting.
                InitFirstPage();
            }));

        }
        private void ShowLogModule()
        {
            // Waits half a second on a worker thread, then checks the version-log settings on the
            // UI thread.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(500);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VerionLogConfig versionConfig = VersionLogHelper.GetVerisonLog();
                    // The About dialog opens when the log is not marked as shown, or when this is
                    // the first login.
                    if (!versionConfig.IsShow || versionConfig.FirstLogin)
                    {
                        DialogHost.ShowHost(new AboutDialog(), "Root");
                    }
                }));
            });
        }

        /// <summary>
        /// 关于
        /// </summary>
        public ICommand AboutCommand => new RelayCommand<Object>((obj) =>
        {
            DialogHost.ShowHost(new AboutDialog(), "Root");

        }, false);
        /// <summary>
        /// 启动服务
        /// </summary>
        public ICommand ServiceChangeCommand => new RelayCommand(() =>
        {
            // The toggle's new state is already bound to IsServiceChecked when this runs, so it
            // chooses start or stop.
            if(IsServiceChecked)
            {
                cardSetting.StartService();
            }
            else
            {
                cardSetting.StopService();
            }
        },false);

        public ICommand SettingCommand => new RelayCommand<Object>((obj) =>
        {
            DialogHost.ShowHost(new NetworkSettingView(), "Root");

        }, false);



        /// <summary>
        /// 开启指引
        /// </summary>
        public ICommand GuidCommand => new RelayCommand<Object>((obj) =>
        {
            NaviMenuByName("开票点设置");
            // Opens the tax-point settings tab first, so the guide steps appear over that page.
            GuideHelper.ShowGuideWindowCommand.Execute(GuideLists);
        }, false);
        /// <summary>
        /// 打开视图，不能  关掉窗口直接退出
        /// </summary>
        public ICommand CloseCommand => new RelayCommand<Object>((obj) =>
        {
            HomeView window = obj as HomeView;
            // A false answer hides the window to the tray and keeps everything running.
            if (!DialogHelper.ShowQuestion("您确定要退出还是隐藏到任务栏？", "提示", true))
            {
                window.Hide();
                return;
            }
            // Shutdown order: stop update checks, stop the card service and its monitor, let the
            // card view model finish its close work, then remove the tray icon.
            updateMonitor.Stop();
            logger.Info("窗体关闭");

            if (cardSetting != null)
            {
                cardSetting.StopService();
                // The null-conditional covers a card view model whose monitor service was never
                // created.
                cardSetting._monitorService?.Stop();
                cardSetting.ProcessWhenClosed(); ;

            }
            //关闭托盘
            _tbi?.CloseBalloon();
            _tbi?.Dispose();
            logger.Info("关闭助手");

            window.Close();
            logger.Info("start exit");

            // Kill ends the process at once, so nothing after the window close gets a chance to
            // run.
            Process.GetCurrentProcess().Kill();

        }, false);

        /// <summary>
        /// 初始化
        /// </summary>
        public ICommand LoadCommand => new RelayCommand<Object>((obj) =>
        {

            Window window = obj as Window;


            // Device detection and menu setup run off the UI thread; the parts that touch UI
            // objects are sent to the dispatcher.
            var task = Task.Factory.StartNew(() =>
            {
                IsLoading = true;
                // Base device initialisation runs first, before ChoseDeviceVM reads the device
                // name.
                ViewModelLocator.InitlizeBaseDevice();
                // cardSetting stays null for an unmatched name. Later calls that dereference it
                // (page switching, USB events, StartService) would throw in that case.
                ChoseDeviceVM();
                // BeginInvoke queues the tray setup without waiting, so InitTbi may run after
                // InitMenu on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    InitTbi(window);
                }));
                /*初始化窗体菜单*/
                InitMenu();
                /*关闭LOading动画*/
                IsLoading = false;
                // When StartServiceOnLogin is set, the service starts right after the menus are
                // ready, without the toggle being used.
                var appconfig = AppConfigHelper.GetInstance().GetSettings();
                if (appconfig.StartServiceOnLogin)
                {
                    cardSetting.StartService();
                }
                ShowLogModule();
            });
            // A faulted task's Exception is an AggregateException, so the first inner exception's
            // message is logged.
            task.ContinueWith(t =>
            {
                // A load that failed is logged and ends the loading overlay.
                logger.Error("HomeView load:" + t.Exception.InnerException?.Message);
                // The overlay is cleared here because the IsLoading = false inside the task is
                // never reached after an exception.
                IsLoading = false;
            }, TaskContinuationOptions.OnlyOnFaulted);

        }, false);
    }

}
