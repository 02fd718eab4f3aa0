using System;
using System.Windows;

namespace peldavik.windows.dzfp.BillingAssistant.Concorrent
{
    /// <summary>
    /// Runs code on the UI thread and waits for it.
    /// </summary>
    public static class UICaller
    {
        public delegate void UpdateUIMethod();

        public static void Invoke(UpdateUIMethod method)
        {
            Application.Current.Dispatcher.Invoke(new Action(method));
        }

        public static object Invoke(Func<object> method)
        {
            return Application.Current.Dispatcher.Invoke(method);
        }

        public static T GetValueFromUI<T>(Func<T> method)
        {
            return Application.Current.Dispatcher.Invoke(method);
        }
    }
}
