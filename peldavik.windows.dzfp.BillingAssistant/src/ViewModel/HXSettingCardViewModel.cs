using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Microsoft.WindowsAPICodePack.Dialogs;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Business.TaxCardService;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Monitor.monitor;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The card of an HX tax card (金税盘). The base holds the settings and runs the services; this
    /// card checks the settings against the device before they are saved, sets the device up when
    /// the service starts and stops what it started.
    /// </summary>
    public class HXSettingCardViewModel : CardSettingBase
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public HXSettingCardViewModel()
        {
            try
            {
                InitInvoiceSetting();
                NoticeEventClass.RestartTokenMonitor += RestartTokenMonitor;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message + "trace:" + ex.StackTrace);
                SetStatus(ex.Message);
            }
        }

        public ICommand SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<object>((obj) =>
                {
                    IsZDYT();
                    OnKPOrRzInfoModify(SelectedBiStation);
                    SwitchInfoByBillStation(SelectedBiStation);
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
        /// The tax software's folder the user picks; one without the tax software is refused.
        /// </summary>
        public ICommand SoftFolderCommand
        {
            get
            {
                return new RelayCommand<object>((obj) =>
                {
                    var dialog = new CommonOpenFileDialog { IsFolderPicker = true, EnsurePathExists = true, InitialDirectory = SoftFolderPath };
                    if (dialog.ShowDialog() != CommonFileDialogResult.Ok) { return; }
                    if (AppConfigHelper.GetInstance().SoftFolderType(dialog.FileName) == equipmentType.NONE)
                    {
                        DialogHelper.ShowOK("税控软件目录不合法", "提示");
                        return;
                    }
                    SoftFolderPath = dialog.FileName;
                });
            }
        }

        /// <summary>
        /// The saved devices of the station are selected, and the station's rights (BKP, BRZ) set.
        /// </summary>
        public override void InitInvoiceSetting()
        {
            InitlizeBillingstations();
            SwitchInfoByBillStation(SelectedBiStation);
            if (AppConfigHelper.GetInstance().Setting != null)
            {
                UpdateUIByConfig(AppConfigHelper.GetInstance().Setting);
                OnKPOrRzInfoModify(SelectedBiStation);
            }
            InitlizeTaxInfo(SwjgDm);
        }

        /// <summary>
        /// 重启认证服务
        /// </summary>
        private void RestartTokenMonitor()
        {
            // Throws when the monitor service has not been created yet, before the first start or
            // after a start that failed.
            if (_monitorService == null)
            {
                throw new Exception("认证服务尚未启动，请稍后重试");
            }
            _monitorService.tokenMonitor.Restart();
        }

        public override bool DoApplySettings()
        {
            SetStatus("正在检查配置项...");
            var setting = GetInvoiceSetting();
            string checkMsg = setting.CheckValid();
            if (string.IsNullOrEmpty(checkMsg) && !GatherEinvoiceHelper.GetBConnection(SelectedBiStation.Nsrsbh))
            {
                checkMsg = "插入的【税控盘】与所选择的【开票点】不匹配，请更换【税盘】或更改【开票点】";
            }
            if (!string.IsNullOrEmpty(checkMsg))
            {
                DialogHelper.ShowOK(checkMsg, "提示");
                SetStatus("配置错误");
                return false;
            }
            return SaveInvoiceSettingSync(setting);
        }

        public override SkpDeviceType GetSkpDeviceType()
        {
            DeviceType = "金税盘";
            return SkpDeviceType.HX_SKP;
        }

        /// <summary>
        /// The device gets the card's settings and starts uploading its invoices.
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
                logger.Error("InitDevice:" + ex.Message + "," + ex.StackTrace);
                IndicateStoppedService();
                return false;
            }
        }

        /// <summary>
        /// Undoes the start: the platform hears the devices stopped (20), the device stops
        /// uploading, and the services stop.
        /// </summary>
        public override void StopService()
        {
            base.StopService();
            IndicateStopService();
            Task.Factory.StartNew(() =>
            {
                PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED);
                ServiceDataContext.TaxDevice.StopUpload();
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    logger.Error("StopService:" + t.Exception.InnerException?.Message);
                }
                compositeHooks.OnServiceStoped(LifeCycleArgs.Empty);
                IndicateStoppedService();
            });
        }

        public override void ProcessWhenClosed()
        {
        }
    }
}
