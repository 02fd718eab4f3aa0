using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// TaxLoading.xaml 的交互逻辑
    /// </summary>
    public partial class TaxLoading : UserControl
    {
        public TaxLoading()
        {
            InitializeComponent();
        }
    }
}
