namespace EVNOLIO {
    /// <summary>
    /// Raised by Skpc when the device answers a returncode other than 0.
    /// </summary>
    internal delegate void OperateEventHandler(object sender, OperateEventArgs e);
}
