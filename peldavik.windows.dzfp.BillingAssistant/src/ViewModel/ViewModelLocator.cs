using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The view models, from MvvmLight's SimpleIoc behind ServiceLocator (App.xaml's resource
    /// "Locator"). Home, NameAuthentication and the card of the tax device are one instance each
    /// for the whole program; the other views get a new one each time.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// The family of the tax device present, as the start found it.
        /// </summary>
        public static peldavik.windows.dzfp.Common.DeviceType deviceType;

        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<HomeViewModel>();
            SimpleIoc.Default.Register<NameAuthenticationViewModel>();
            SimpleIoc.Default.Register<FlowChartViewModel>();
            SimpleIoc.Default.Register<CheckUsbViewMoel>();
            SimpleIoc.Default.Register<BatchPrintViewModel>();
            SimpleIoc.Default.Register<ChartViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<PasswordConfirmViewModel>();
        }

        /// <summary>
        /// Registers the card view models of the tax devices; each is built when first asked for.
        /// </summary>
        public static void InitlizeBaseDevice()
        {
            if (!SimpleIoc.Default.IsRegistered<HXSettingCardViewModel>())
            {
                SimpleIoc.Default.Register<HXSettingCardViewModel>();
                SimpleIoc.Default.Register<BwServerSettingCardViewModel>();
                SimpleIoc.Default.Register<UkeySettingCardViewModel>();
            }
        }

        public HomeViewModel Home => ServiceLocator.Current.GetInstance<HomeViewModel>();

        public NameAuthenticationViewModel NameAuthentication => ServiceLocator.Current.GetInstance<NameAuthenticationViewModel>();

        public FlowChartViewModel FlowChart => SimpleIoc.Default.GetInstanceWithoutCaching<FlowChartViewModel>();

        public CheckUsbViewMoel CheckUsb => SimpleIoc.Default.GetInstanceWithoutCaching<CheckUsbViewMoel>();

        public BatchPrintViewModel BatchPrint => SimpleIoc.Default.GetInstanceWithoutCaching<BatchPrintViewModel>();

        public LoginViewModel Login => SimpleIoc.Default.GetInstanceWithoutCaching<LoginViewModel>();

        public PasswordConfirmViewModel PasswordConfirm => SimpleIoc.Default.GetInstanceWithoutCaching<PasswordConfirmViewModel>();
    }
}
