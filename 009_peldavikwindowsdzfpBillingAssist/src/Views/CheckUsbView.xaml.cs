using System.Windows;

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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
