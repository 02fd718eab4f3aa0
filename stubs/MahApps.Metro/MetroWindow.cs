// Stand-in for MahApps.Metro.Controls.MetroWindow: the window class that MessageWindow.xaml is a root
// element of; it is a plain WPF Window, drawn with the system's own frame.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
