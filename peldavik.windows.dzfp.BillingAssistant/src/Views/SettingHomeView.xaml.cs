using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// SettingHomeView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingHomeView : UserControl
    {
        /// <summary>
        /// Shown as HomeViewModel.CurrentPage inside HomeView, so it takes HomeViewModel as its
        /// DataContext from there.
        /// </summary>
        public SettingHomeView()
        {
            InitializeComponent();
        }
    }
}
