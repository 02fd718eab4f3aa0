/*
 * A plain window whose two click handlers both just close it; the constructor only loads the XAML.
 */
using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// WechatEQRcode.xaml 的交互逻辑
    /// </summary>
    public partial class WechatEQRcode : Window
    {
        public WechatEQRcode()
        {
            InitializeComponent();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
