using com.peldavik.fp.BreakLib.Client;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
	/// <summary>
	/// LoginView.xaml 的交互逻辑
	/// </summary>
	public partial class LoginView : WindowBase
	{
		/// <summary>
		/// Shared NLog logger for this window class.
		/// </summary>
		static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public LoginView()
		{
			InitializeComponent();
		}

		LoginViewModel ViewModel => DataContext as LoginViewModel;

		/// <summary>
		/// A PasswordBox's password can't be bound: the remembered passwords are shown here, then
		/// RenderCommand runs the update check and the login on start. It runs once the content has
		/// rendered, when the dialog host "Root" that shows the update offer has registered itself.
		/// </summary>
		private void Window_ContentRendered(object sender, System.EventArgs e)
		{
			passwordBox1.Password = ViewModel.UserPassword ?? "";
			CapasswordBox.Password = ViewModel.CaPassword ?? "";
			ViewModel.RenderCommand.Execute(this);
		}

		private void passwordBox1_PasswordChanged(object sender, RoutedEventArgs e)
		{
			ViewModel.UserPassword = passwordBox1.Password;
		}

		private void CapasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			ViewModel.CaPassword = CapasswordBox.Password;
		}

		/// <summary>
		/// A saved account chosen in the list brings its remembered password ("ReadPwd").
		/// </summary>
		private void AccountCombox_SelectedChangeEvent(object sender, SelectionChangedEventArgs e)
		{
			if (sender is AccountInfo account)
			{
				Messenger.Default.Send<object>(account, "ReadPwd");
				passwordBox1.Password = ViewModel.UserPassword ?? "";
			}
		}

		#region windowmove
		/// <summary>
		/// Dragging the title border moves the borderless window. The check skips the drag if the
		/// button is no longer pressed.
		/// </summary>
		public void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
				DragMove();
		}
		#endregion
		private void passwordBox1_GotFocus(object sender, RoutedEventArgs e)
		{

		}

		private void passwordBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		private void passwordBox1_GotFocus_1(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// The × button closes the login window without attempting a login.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
