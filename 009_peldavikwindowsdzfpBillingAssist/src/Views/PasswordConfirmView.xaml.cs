using System.Windows;
using System.Windows.Input;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// PasswordConfirmView.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordConfirmView : WindowBase
    {
        public PasswordConfirmView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing the window discards whatever was typed into the password box.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Pressing the left mouse button on the header lets the user drag the borderless window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
