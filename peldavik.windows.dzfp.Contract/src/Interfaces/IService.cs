using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Interfaces
{
    /// <summary>
    /// A background service the assistant starts and stops with its service toggle.
    /// </summary>
    public interface IService
    {
        bool Start();

        bool Stop();

        /// <summary>
        /// Stops what must not outlive the window.
        /// </summary>
        bool StopWhenWindowClosed();

        /// <summary>
        /// Why the last Start failed, for the user.
        /// </summary>
        List<string> ErrorMsg { get; set; }
    }
}
