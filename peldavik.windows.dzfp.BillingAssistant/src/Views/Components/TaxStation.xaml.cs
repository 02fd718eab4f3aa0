using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// TaxStation.xaml 的交互逻辑
    /// </summary>
    public partial class TaxStation : UserControl
    {
        /// <summary>
        /// The DataContext is the device's card view model (CardSettingBase), set by whoever shows
        /// the view.
        /// </summary>
        public TaxStation()
        {
            InitializeComponent();
        }
    }
}
