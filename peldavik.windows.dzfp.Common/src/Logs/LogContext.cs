namespace peldavik.windows.dzfp.Common.Logs
{
    /// <summary>
    /// What the log reports carry about this client: who is logged in, the device and its software.
    /// </summary>
    public class LogContext
    {
        public static LogContext Instance { get; } = new LogContext();

        public LogContextHolder Holder { get; } = new LogContextHolder();
    }
}
