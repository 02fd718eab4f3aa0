using System.Collections.Generic;
using peldavik.windows.dzfp.Contract.Interfaces;

namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// The timers that run with the service: the data repair and the tax bureau's token.
    /// </summary>
    public class MonitorService : IService
    {
        public RepairMonitor repairMonitor { get; } = new RepairMonitor();

        public TokenMonitor tokenMonitor { get; } = new TokenMonitor();

        public List<string> ErrorMsg { get; set; } = new List<string>();

        public bool Start()
        {
            repairMonitor.Start();
            tokenMonitor.Start();
            return true;
        }

        public bool Stop()
        {
            repairMonitor.Stop();
            tokenMonitor.Stop();
            return true;
        }

        public bool StopWhenWindowClosed()
        {
            return Stop();
        }
    }
}
