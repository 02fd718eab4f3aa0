/*
 * Shows a message and, once rendered, optionally runs the ThreadStart work on a separate thread.
 */
using System;
using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow
    {
        public System.Threading.ThreadStart ThreadStart
        {
            get;
            set;
        }

        public MessageWindow(string message)
        {
            InitializeComponent();
            this.Mesageshow.Content = message;
        }

        private void MetroWindow_ContentRendered(object sender, EventArgs e)
        {
            // ThreadStart must be set before the content renders; the work runs off the UI thread,
            // and as a background thread it won't keep the process alive.
            if (this.ThreadStart != null)
            {
                (new System.Threading.Thread(this.ThreadStart)
                {
                    IsBackground = true
                }).Start();
            }
        }
    }
}
