using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// PrintGroup.xaml 的交互逻辑
    /// </summary>
    public partial class PrintGroup : UserControl
    {
        /// <summary>
        /// The DataContext is the device's card view model (CardSettingBase), set by whoever shows
        /// the view.
        /// </summary>
        public PrintGroup()
        {
            InitializeComponent();
        }
    }
}
