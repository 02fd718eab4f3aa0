using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace peldavik.windows.dzfp.Asset.Controls
{
    /// <summary>
    /// The place in a window where DialogHost shows a view over the window's content. Windows put one
    /// in their XAML under a name ("Root", "Continer") and DialogHost finds it by that name.
    /// </summary>
    public class ShowWindowDialog : ContentControl
    {
        private static readonly Dictionary<string, ShowWindowDialog> hosts = new Dictionary<string, ShowWindowDialog>();

        public ShowWindowDialog()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Loaded += (s, e) => { lock (hosts) hosts[Name] = this; };
            Unloaded += (s, e) => { lock (hosts) if (hosts.TryGetValue(Name, out var h) && h == this) hosts.Remove(Name); };
        }

        internal static ShowWindowDialog Find(string name)
        {
            lock (hosts)
            {
                return hosts.TryGetValue(name, out var host) ? host : null;
            }
        }

        internal void Show(UserControl view)
        {
            Content = view;
            Visibility = Visibility.Visible;
        }

        internal void Hide()
        {
            Content = null;
            Visibility = Visibility.Collapsed;
        }
    }
}
