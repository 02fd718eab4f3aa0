// Stand-in for System.Windows.WindowState of WPF's PresentationFramework (tests under Mono only).
namespace System.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
