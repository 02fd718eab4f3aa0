namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// What a device notification says: the system is detecting devices (Detecting), a device was
    /// plugged in (Insert, then Arrival once it is ready) or pulled out (Remove, then
    /// RemoveComplete).
    /// </summary>
    public enum DeviceBehavior
    {
        Insert,
        Remove,
        Arrival,
        RemoveComplete,
        Detecting
    }
}
