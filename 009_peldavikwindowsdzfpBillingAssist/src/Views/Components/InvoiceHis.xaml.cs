using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// InvoiceHis.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceHis : UserControl
    {
        public InvoiceHis()
        {
            InitializeComponent();
        }
    }
}
