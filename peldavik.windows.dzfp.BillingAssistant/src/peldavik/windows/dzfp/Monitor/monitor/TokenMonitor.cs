using System;
using System.Threading;
using NLog;
using peldavik.windows.dzfp.GatherEinvoice;

namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// Keeps the tax bureau's token fresh: checks it every hour while it runs, and gets a new one
    /// when the platform says it expired.
    /// </summary>
    public class TokenMonitor
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private Timer timer;

        public void Start()
        {
            timer = new Timer(state => DoCheck(), null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// Checks again an hour from now.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        public static void DoCheck()
        {
            try
            {
                if (PrivateApi.IsTokenExpired())
                {
                    logger.Info("税局token已过期，重新获取");
                    TaxMechToken.StartGettoken();
                }
            }
            catch (Exception ex)
            {
                logger.Error("检查税局token失败：" + ex.Message);
            }
        }
    }
}
