using System;
using System.Windows;

namespace peldavik.windows.dzfp.Asset.Controls
{
    /// <summary>
    /// Message boxes drawn with DialogView. Callers on worker threads are marshalled to the UI thread,
    /// and each call returns the button that was pressed.
    /// </summary>
    public static class DialogHelper
    {
        public static MessageBoxResult Show(string msg)
        {
            return ShowOK(msg, "");
        }

        public static MessageBoxResult ShowOK(string msg, string title)
        {
            return ShowDialog(msg, title, MessageBoxButton.OK);
        }

        /// <summary>
        /// Asks with 是/否 when yesNo is set, with 确定/取消 otherwise; true when the answer is yes or OK.
        /// </summary>
        public static bool ShowQuestion(string msg, string title, bool yesNo)
        {
            var result = ShowDialog(msg, title, yesNo ? MessageBoxButton.YesNo : MessageBoxButton.OKCancel);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }

        private static MessageBoxResult ShowDialog(string msg, string title, MessageBoxButton buttons)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return (MessageBoxResult)dispatcher.Invoke(new Func<MessageBoxResult>(() => ShowDialog(msg, title, buttons)));
            }
            var result = MessageBoxResult.None;
            var view = new DialogView();
            var window = new Window
            {
                Title = title,
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            view.Msg.Text = msg;
            Wire(view.btnOK, MessageBoxResult.OK, buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel);
            Wire(view.btnCancel, MessageBoxResult.Cancel, buttons == MessageBoxButton.OKCancel);
            Wire(view.btnYES, MessageBoxResult.Yes, buttons == MessageBoxButton.YesNo);
            Wire(view.btnNO, MessageBoxResult.No, buttons == MessageBoxButton.YesNo);
            window.ShowDialog();
            return result;

            void Wire(System.Windows.Controls.Button button, MessageBoxResult value, bool visible)
            {
                button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                button.Click += (s, e) =>
                {
                    result = value;
                    window.Close();
                };
            }
        }
    }
}
