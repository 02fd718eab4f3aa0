using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// PrintGroup.xaml 的交互逻辑
    /// </summary>
    public partial class PrintGroup : UserControl
    {
        public PrintGroup()
        {
            InitializeComponent();
        }
    }
}
