using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// RemainTimesView.xaml 的交互逻辑
    /// </summary>
    public partial class RemainTimesView : Window
    {
        /// <summary>
        /// Shows how many logins the user has left (0 when login is forbidden).
        /// </summary>
        public RemainTimesView(int remainTimes)
        {
            InitializeComponent();
            RemainTimes.Text = remainTimes.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
