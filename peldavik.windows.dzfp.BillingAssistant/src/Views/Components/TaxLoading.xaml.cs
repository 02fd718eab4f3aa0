using System.Windows;
using System.Windows.Controls;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Components
{
    /// <summary>
    /// TaxLoading.xaml 的交互逻辑
    /// </summary>
    public partial class TaxLoading : UserControl
    {
        /// <summary>
        /// The DataContext is the device's card view model (CardSettingBase), set by whoever shows
        /// the view.
        /// </summary>
        public TaxLoading()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wizard's last step: what the steps before chose is saved, so Home takes the
        /// wizard's place.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HomeView homeView = new HomeView();
            Window.GetWindow(this)?.Close();
            homeView.Show();
        }
    }
}
