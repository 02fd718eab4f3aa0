namespace peldavik.windows.dzfp.Common.Model
{
    /// <summary>
    /// VerionLog.txt: whether the version notes were already shown after an update.
    /// </summary>
    public class VerionLogConfig
    {
        public bool FirstLogin { get; set; }

        public bool IsShow { get; set; }
    }
}
