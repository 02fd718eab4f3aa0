using System;
using System.ComponentModel;
using System.Threading;

namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// Says when the data repair is due: "Repair" changes every half hour while it runs.
    /// </summary>
    public class RepairMonitor : INotifyPropertyChanged
    {
        private Timer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime Repair { get; private set; }

        public void Start()
        {
            timer = new Timer(state =>
            {
                Repair = DateTime.Now;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Repair"));
            }, null, TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(30));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
