using peldavik.windows.dzfp.Asset.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace peldavik.windows.dzfp.Asset
{
    /// <summary>
    /// Shows a view inside a window's ShowWindowDialog host and waits, as a modal dialog does, until
    /// the view closes itself with Close.
    /// </summary>
    public static class DialogHost
    {
        private static readonly Dictionary<UserControl, KeyValuePair<ShowWindowDialog, DispatcherFrame>> shown =
            new Dictionary<UserControl, KeyValuePair<ShowWindowDialog, DispatcherFrame>>();

        public static void ShowHost(UserControl view, string hostName)
        {
            var host = ShowWindowDialog.Find(hostName) ?? throw new InvalidOperationException("找不到对话框宿主：" + hostName);
            host.Dispatcher.Invoke(() =>
            {
                var frame = new DispatcherFrame();
                shown[view] = new KeyValuePair<ShowWindowDialog, DispatcherFrame>(host, frame);
                host.Show(view);
                Dispatcher.PushFrame(frame);
            });
        }

        public static void Close(UserControl view)
        {
            view.Dispatcher.Invoke(() =>
            {
                if (shown.TryGetValue(view, out var entry))
                {
                    shown.Remove(view);
                    entry.Key.Hide();
                    entry.Value.Continue = false;
                }
            });
        }
    }
}
