using System;
using System.IO;
using System.Threading;
using NLog;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Text;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.GatherEinvoice;

namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// Asks the update host (./Update/Setting.ini: Version, UpdateHost) every hour whether a newer
    /// client is out, and shows the update warning when one is.
    /// </summary>
    public class UpdateMonitor
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const string IniFile = @"./Update/Setting.ini";
        private Timer timer;

        public void Start()
        {
            timer = new Timer(state => Check(), null, TimeSpan.Zero, TimeSpan.FromHours(1));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private static void Check()
        {
            if (!File.Exists(IniFile))
            {
                return;
            }
            try
            {
                string version = TextUtil.getIniString("Setting", "Version", "", IniFile);
                string host = TextUtil.getIniString("Setting", "UpdateHost", "", IniFile);
                if (PrivateApi.RequestUpdate(version, host, new UpdateResponseInfo()))
                {
                    NoticeEventClass.WarinUpdateMsg?.Invoke("发现新版本", true);
                }
            }
            catch (Exception ex)
            {
                logger.Error("检查更新失败：" + ex.Message);
            }
        }
    }
}
