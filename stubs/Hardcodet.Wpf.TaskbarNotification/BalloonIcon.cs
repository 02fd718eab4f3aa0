// Stand-in for Hardcodet.Wpf.TaskbarNotification.BalloonIcon: the symbol HomeViewModel shows in its
// balloon tips.
namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info
    }
}
