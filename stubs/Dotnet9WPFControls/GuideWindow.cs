// Stand-in for the window Dotnet9WPFControls shows for one guide step: the title, the text and one
// button that closes it, placed under the step's target, or centred on the active window.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dotnet9WPFControls.Controls;

namespace Dotnet9WPFControls.Helpers
{
    internal class GuideWindow : Window
    {
        private readonly GuideInfo step;

        public GuideWindow(GuideInfo step)
        {
            this.step = step;
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Title = step.Title ?? string.Empty;

            var text = new TextBlock
            {
                Text = step.Content ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                Width = step.Width,
                MinHeight = step.Height
            };
            var button = new Button
            {
                Content = step.ButtonContent ?? string.Empty,
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(12, 2, 12, 2),
                Margin = new Thickness(0, 8, 0, 0),
                IsDefault = true
            };
            button.Click += (s, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text);
            panel.Children.Add(button);
            Content = panel;

            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != this)
                ?? Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsLoaded)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Loaded += (s, e) => PlaceUnderTarget();
        }

        /// <summary>Moves the window to just below the target's lower left corner, when the target is on screen.</summary>
        private void PlaceUnderTarget()
        {
            var target = step.Target;
            if (target == null || !target.IsVisible || PresentationSource.FromVisual(target) == null)
            {
                return;
            }
            Point corner = target.PointToScreen(new Point(0, target.ActualHeight));
            var source = PresentationSource.FromVisual(this);
            Matrix fromDevice = source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            corner = fromDevice.Transform(corner);
            Left = corner.X;
            Top = corner.Y + 4;
        }
    }
}
