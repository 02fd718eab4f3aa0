namespace peldavik.windows.dzfp.Monitor.monitor
{
    public delegate void UsbStateChangedEventHandler(UsbChangedEventArgs e);

    public class UsbChangedEventArgs
    {
        public UsbChangedEventArgs(SkpDeviceType deviceType, DeviceBehavior behavior)
        {
            DeviceType = deviceType;
            Behavior = behavior;
        }

        public SkpDeviceType DeviceType { get; }

        public DeviceBehavior Behavior { get; }
    }
}
