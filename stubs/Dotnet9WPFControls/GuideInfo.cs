// Stand-in for Dotnet9WPFControls.Controls.GuideInfo: one step of a guide, a title and a text shown
// next to a target element (or in the middle of the window when there is none), closed with a button.
using System.Windows;

namespace Dotnet9WPFControls.Controls
{
    public class GuideInfo
    {
        public GuideInfo(string title, string content, string buttonContent, FrameworkElement target, double width, double height)
        {
            Title = title;
            Content = content;
            ButtonContent = buttonContent;
            Target = target;
            Width = width;
            Height = height;
        }

        internal string Title { get; }

        internal string Content { get; }

        internal string ButtonContent { get; }

        internal FrameworkElement Target { get; }

        /// <summary>The size of the text area, in device-independent pixels.</summary>
        internal double Width { get; }

        internal double Height { get; }
    }
}
