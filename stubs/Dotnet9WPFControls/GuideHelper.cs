// Stand-in for Dotnet9WPFControls.Helpers.GuideHelper: a command that takes a list of GuideInfo and
// shows the steps one after another, each in a small window whose button opens the next step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dotnet9WPFControls.Controls;

namespace Dotnet9WPFControls.Helpers
{
    public static class GuideHelper
    {
        /// <summary>The parameter is the guide: an IEnumerable of GuideInfo (null steps are skipped).</summary>
        public static ICommand ShowGuideWindowCommand { get; } = new ShowGuideCommand();

        private sealed class ShowGuideCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return parameter is IEnumerable<GuideInfo>;
            }

            public void Execute(object parameter)
            {
                var steps = (parameter as IEnumerable<GuideInfo>)?.Where(g => g != null).ToList();
                if (steps != null && steps.Count > 0)
                {
                    ShowStep(steps, 0);
                }
            }
        }

        private static void ShowStep(IList<GuideInfo> steps, int index)
        {
            var window = new GuideWindow(steps[index]);
            if (index + 1 < steps.Count)
            {
                window.Closed += (s, e) => ShowStep(steps, index + 1);
            }
            window.Show();
        }
    }
}
