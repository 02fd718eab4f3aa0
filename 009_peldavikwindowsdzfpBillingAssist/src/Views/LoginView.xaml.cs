using com.peldavik.fp.BreakLib.Client;
using GalaSoft.MvvmLight;
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
