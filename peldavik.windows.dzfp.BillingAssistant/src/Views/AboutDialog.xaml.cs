using System.Windows;
using System.Windows.Controls;
using peldavik.windows.dzfp.Asset;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : UserControl
    {
        /// <summary>
        /// Shown in HomeView's "Root" host, so it takes HomeViewModel as its DataContext from there.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }
    }
}
