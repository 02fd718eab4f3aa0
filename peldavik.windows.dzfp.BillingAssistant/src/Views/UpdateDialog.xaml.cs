using System.Windows;
using System.Windows.Controls;
using peldavik.windows.dzfp.Asset;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// UpdateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateDialog : UserControl
    {
        /// <summary>
        /// Shows the newer version and its notes. Shown through DialogHost.ShowHost.
        /// </summary>
        public UpdateDialog(UpdateResponseInfo updateResponse)
        {
            InitializeComponent();
            SoftwareVersion.Text = updateResponse?.datas?.softwareVersion;
            UpdateContent.Text = updateResponse?.datas?.content;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }
    }
}
