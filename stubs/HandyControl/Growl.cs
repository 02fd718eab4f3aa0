// Stand-in for HandyControl.Controls.Growl: Info(message, token) shows the message in a small window
// at the top right of the screen's work area, under any notices still open, without taking the focus;
// it closes itself after a few seconds or when clicked. The token names the panel a notice belongs to;
// no panel registers here, so every token goes to the one screen-wide stack.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    public static class Growl
    {
        private const double NoticeWidth = 320;
        private const double Gap = 8;
        private static readonly TimeSpan ShownFor = TimeSpan.FromSeconds(6);

        // Touched only on the dispatcher's thread.
        private static readonly List<Window> open = new List<Window>();

        /// <summary>Callable from any thread; the notice is shown on the application's UI thread.</summary>
        public static void Info(string message, string token)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (dispatcher.CheckAccess())
            {
                Show(message);
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => Show(message)));
            }
        }

        private static void Show(string message)
        {
            var text = new TextBlock
            {
                Text = message ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.White
            };
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = NoticeWidth,
                SizeToContent = SizeToContent.Height,
                Background = new SolidColorBrush(Color.FromRgb(0x32, 0x6C, 0xF3)),
                Content = new Border { Padding = new Thickness(14, 10, 14, 10), Child = text }
            };

            var timer = new DispatcherTimer { Interval = ShownFor };
            timer.Tick += (s, e) => window.Close();
            window.MouseLeftButtonUp += (s, e) => window.Close();
            window.SizeChanged += (s, e) => Arrange();
            window.Closed += (s, e) =>
            {
                timer.Stop();
                open.Remove(window);
                Arrange();
            };

            open.Add(window);
            window.Show();
            Arrange();
            timer.Start();
        }

        /// <summary>Stacks the open notices from the top right corner of the work area down.</summary>
        private static void Arrange()
        {
            Rect area = SystemParameters.WorkArea;
            double top = area.Top + Gap;
            foreach (Window window in open)
            {
                window.Left = area.Right - NoticeWidth - Gap;
                window.Top = top;
                top += window.ActualHeight + Gap;
            }
        }
    }
}
