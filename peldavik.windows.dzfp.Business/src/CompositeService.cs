using System.Collections.Generic;
using System.Linq;
using peldavik.windows.dzfp.Contract.Interfaces;

namespace peldavik.windows.dzfp.Business
{
    /// <summary>
    /// Several services (one per tax device) started and stopped as one.
    /// </summary>
    public class CompositeService : IService
    {
        private readonly IList<IService> services;

        public CompositeService(IList<IService> services)
        {
            this.services = services;
        }

        public List<string> ErrorMsg { get; set; } = new List<string>();

        /// <summary>
        /// Starts every service; true when all of them started. ErrorMsg then holds theirs.
        /// </summary>
        public bool Start()
        {
            bool started = true;
            foreach (var service in services)
            {
                started &= service.Start();
            }
            ErrorMsg = services.Where(s => s.ErrorMsg != null).SelectMany(s => s.ErrorMsg).ToList();
            return started;
        }

        public bool Stop()
        {
            bool stopped = true;
            foreach (var service in services)
            {
                stopped &= service.Stop();
            }
            return stopped;
        }

        public bool StopWhenWindowClosed()
        {
            bool stopped = true;
            foreach (var service in services)
            {
                stopped &= service.StopWhenWindowClosed();
            }
            return stopped;
        }
    }
}
