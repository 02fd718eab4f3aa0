using System;
using System.Threading.Tasks;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Business.TaxCardService;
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
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message + "trace:" + ex.StackTrace);
                SetStatus(ex.Message);
            }
        }

        public override void InitInvoiceSetting()
        {
            InitlizeBillingstations();
            if (AppConfigHelper.GetInstance().Setting != null)
            {
                UpdateUIByConfig(AppConfigHelper.GetInstance().Setting);
            }
            InitlizeTaxInfo(SwjgDm);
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
            SaveInvoiceSettingSync(setting);
            return true;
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
