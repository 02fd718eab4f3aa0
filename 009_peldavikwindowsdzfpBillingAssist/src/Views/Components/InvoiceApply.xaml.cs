using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// InvoiceApply.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceApply : UserControl
    {
        public InvoiceApply()
        {
            InitializeComponent();
        }
    }
}
