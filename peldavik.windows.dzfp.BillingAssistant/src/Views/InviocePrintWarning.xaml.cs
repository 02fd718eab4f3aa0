using System.Windows;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// InviocePrintWarning.xaml 的交互逻辑
    /// </summary>
    public partial class InviocePrintWarning : Window
    {
        /// <summary>
        /// Shows the invoice type of the last paper invoice and the device's current invoice code
        /// and number.
        /// </summary>
        public InviocePrintWarning(string fplx, CurrentFPDMHM currentFPDMHM)
        {
            InitializeComponent();
            Fplx.Text = fplx;
            Fpdm.Text = currentFPDMHM.InvTypeCode;
            Fphm.Text = currentFPDMHM.InvNum;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
