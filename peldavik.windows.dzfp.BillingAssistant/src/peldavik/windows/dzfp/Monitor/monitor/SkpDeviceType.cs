namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// The kind of tax device a card or a device notification concerns: HX_SKP the HX tax card,
    /// BW and BW_SKP the BW tax disk, Usb a UKey, DeviceType_Other a device that is none of them.
    /// </summary>
    public enum SkpDeviceType
    {
        UNKNOW_SKP,
        HX_SKP,
        BW_SKP,
        BW,
        UNKNOW,
        Usb,
        Bwdkl,
        None,
        DeviceType_Other
    }
}
