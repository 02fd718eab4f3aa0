using System.Windows;
using System.Windows.Input;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;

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

        PasswordConfirmViewModel ViewModel => DataContext as PasswordConfirmViewModel;

        /// <summary>
        /// A PasswordBox's password can't be bound: the stored password the view model holds is
        /// shown, and what is typed is handed back to it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox1.Password = ViewModel.UserPassword ?? "";
        }

        private void passwordBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.UserPassword = passwordBox1.Password;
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
