using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// NameAuthenticationView.xaml 的交互逻辑
    /// </summary>
    public partial class NameAuthenticationView : Window
    {
        /// <summary>
        /// The buttons pass this window to the view model's commands, which close it through
        /// DialogResult, so it is shown with ShowDialog.
        /// </summary>
        public NameAuthenticationView()
        {
            InitializeComponent();
        }
    }
}
