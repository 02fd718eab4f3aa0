using System.Windows;
using System.Windows.Controls;
using peldavik.windows.dzfp.Asset;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// UpdatwWarnDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatwWarnDialog : UserControl
    {
        public UpdatwWarnDialog()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }
    }
}
