using System;
using System.Diagnostics;
using System.Threading;

namespace peldavik.windows.dzfp.Tests
{
    public static class Wait
    {
        /// <summary>
        /// Polls until the condition holds or the time is up; whether it held.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
