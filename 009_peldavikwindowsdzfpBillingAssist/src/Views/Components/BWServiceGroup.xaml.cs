using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// BWServiceGroup.xaml 的交互逻辑
    /// </summary>
    public partial class BWServiceGroup : UserControl
    {
        public BWServiceGroup()
        {
            InitializeComponent();
        }
    }
}
