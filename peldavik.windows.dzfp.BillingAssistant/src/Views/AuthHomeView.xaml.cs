using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// AuthHomeView.xaml 的交互逻辑
    /// </summary>
    public partial class AuthHomeView : UserControl
    {
        /// <summary>
        /// Shown as HomeViewModel.CurrentPage inside HomeView, so it takes HomeViewModel as its
        /// DataContext from there.
        /// </summary>
        public AuthHomeView()
        {
            InitializeComponent();
        }
    }
}
