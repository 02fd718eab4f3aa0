using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// TaxStation.xaml 的交互逻辑
    /// </summary>
    public partial class TaxStation : UserControl
    {
        public TaxStation()
        {
            InitializeComponent();
        }
    }
}
