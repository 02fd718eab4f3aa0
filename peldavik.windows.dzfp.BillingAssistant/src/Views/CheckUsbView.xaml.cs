using System.Windows;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// CheckUsbView.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUsbView : WindowBase
    {
        public CheckUsbView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InertTaxdevice();
        }

        /// <summary>
        /// Once the UKey is there (at start, or plugged in since), its stored passwords are read and
        /// the login window takes this one's place, as for the other devices.
        /// </summary>
        public override void InertTaxdevice()
        {
            if (DeviceHelper.GetDeviceType() != DeviceType.UKey) return;
            GetSettingFromFileHelper.GetTaxPWDSetting();
            LoginView loginView = new LoginView();
            Close();
            loginView.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
