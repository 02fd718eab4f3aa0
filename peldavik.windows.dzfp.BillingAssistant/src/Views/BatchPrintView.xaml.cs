using System.Windows;
using System.Windows.Controls;
using peldavik.windows.dzfp.Asset;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// BatchPrintView.xaml 的交互逻辑
    /// </summary>
    public partial class BatchPrintView : UserControl
    {
        /// <summary>
        /// The DataContext (BatchPrintViewModel) is set in XAML, so the caller can use it right after
        /// construction.
        /// </summary>
        public BatchPrintView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }
    }
}
