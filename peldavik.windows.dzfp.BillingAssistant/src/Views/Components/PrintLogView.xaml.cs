using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// PrintLogView.xaml 的交互逻辑
    /// </summary>
    public partial class PrintLogView : UserControl
    {
        public PrintLogView()
        {
            InitializeComponent();
        }
    }
}
