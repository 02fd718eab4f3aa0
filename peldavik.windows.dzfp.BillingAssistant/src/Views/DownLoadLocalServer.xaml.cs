using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// DownLoadLocalServer.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadLocalServer : Window
    {
        public DownLoadLocalServer()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
