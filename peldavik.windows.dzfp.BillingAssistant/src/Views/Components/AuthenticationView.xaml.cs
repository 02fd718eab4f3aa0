using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// AuthenticationView.xaml 的交互逻辑
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        /// <summary>
        /// The DataContext is the device's card view model (CardSettingBase), set by whoever shows
        /// the view.
        /// </summary>
        public AuthenticationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects to the tax bureau: the card shows it is busy (StartAuth) and gets the token
        /// (GetToken), whose outcome comes back as the connection state (ChangeAuth).
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(true, "StartAuth");
            Messenger.Default.Send(true, "GetToken");
        }
    }
}
