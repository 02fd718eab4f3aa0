// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon: a tray icon over Windows Forms'
// NotifyIcon, with the WPF ContextMenu opened on a right click, commands run on a left click and a
// double click, and balloon tips. The icon is in the tray while Visibility is Visible.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>How long a balloon tip asks to stay up; Windows may shorten or lengthen it.</summary>
        private const int BalloonTimeout = 10000;

        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();
        private readonly DispatcherTimer clickTimer;
        private string toolTipText;
        private bool disposed;

        public TaskbarIcon()
        {
            // A left click waits out the double-click time, so a double click runs only its own command.
            clickTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(Forms.SystemInformation.DoubleClickTime)
            };
            clickTimer.Tick += (s, e) =>
            {
                clickTimer.Stop();
                Run(LeftClickCommand);
            };
            notifyIcon.MouseClick += OnMouseClick;
            notifyIcon.MouseDoubleClick += OnMouseDoubleClick;
            notifyIcon.Visible = Visibility == Visibility.Visible;
        }

        /// <summary>The tip shown when the pointer rests on the icon (Windows keeps the first 63 characters).</summary>
        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                string text = value ?? string.Empty;
                notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            }
        }

        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public ICommand LeftClickCommand { get; set; }

        public ICommand DoubleClickCommand { get; set; }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            Forms.ToolTipIcon icon = symbol == BalloonIcon.Info ? Forms.ToolTipIcon.Info : Forms.ToolTipIcon.None;
            notifyIcon.ShowBalloonTip(BalloonTimeout, title ?? string.Empty, string.IsNullOrEmpty(message) ? " " : message, icon);
        }

        /// <summary>Takes the icon out of the tray and puts it back, which closes its balloon tip.</summary>
        public void CloseBalloon()
        {
            if (!disposed && notifyIcon.Visible)
            {
                notifyIcon.Visible = false;
                notifyIcon.Visible = true;
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            clickTimer.Stop();
            notifyIcon.MouseClick -= OnMouseClick;
            notifyIcon.MouseDoubleClick -= OnMouseDoubleClick;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && !disposed)
            {
                notifyIcon.Visible = (Visibility)e.NewValue == Visibility.Visible;
            }
        }

        private void OnMouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                clickTimer.Stop();
                clickTimer.Start();
            }
            else if (e.Button == Forms.MouseButtons.Right)
            {
                OpenContextMenu();
            }
        }

        private void OnMouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                clickTimer.Stop();
                Run(DoubleClickCommand);
            }
        }

        /// <summary>
        /// Opens the menu at the pointer, then brings its popup to the foreground so that a click
        /// elsewhere closes it.
        /// </summary>
        private void OpenContextMenu()
        {
            var menu = ContextMenu;
            if (menu == null)
            {
                return;
            }
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
            var source = PresentationSource.FromVisual(menu) as HwndSource;
            if (source != null)
            {
                SetForegroundWindow(source.Handle);
            }
        }

        private static void Run(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
