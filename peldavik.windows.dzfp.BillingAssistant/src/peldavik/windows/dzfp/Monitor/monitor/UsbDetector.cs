using System;
using System.Runtime.InteropServices;

namespace peldavik.windows.dzfp.Monitor.monitor
{
    /// <summary>
    /// Turns Windows' device notifications (WM_DEVICECHANGE, for the device interface class a
    /// window registers) into StateChanged events. Which tax device a change concerns is told by
    /// looking again at the tax device present: an arrival or removal that leaves it as it was
    /// concerns another device (DeviceType_Other).
    /// </summary>
    public class UsbDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVNODES_CHANGED = 0x0007;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        private SkpDeviceType present;

        public event UsbStateChangedEventHandler StateChanged;

        public UsbDetector()
        {
            present = Detect();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// Asks Windows to send the window's messages about devices of this interface class.
        /// </summary>
        public void RegisterDeviceNotification(IntPtr handle, string guid)
        {
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = new Guid(guid)
            };
            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                RegisterDeviceNotification(handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The window's message hook (HwndSourceHook).
        /// </summary>
        public IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVNODES_CHANGED:
                        Raise(Detect(), DeviceBehavior.Detecting);
                        break;
                    case DBT_DEVICEARRIVAL:
                        Changed(DeviceBehavior.Insert, DeviceBehavior.Arrival);
                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        Changed(DeviceBehavior.Remove, DeviceBehavior.RemoveComplete);
                        break;
                }
            }
            return IntPtr.Zero;
        }

        private void Changed(DeviceBehavior first, DeviceBehavior then)
        {
            SkpDeviceType now = Detect();
            SkpDeviceType concerned = now == present ? SkpDeviceType.DeviceType_Other : (now == SkpDeviceType.None ? present : now);
            present = now;
            Raise(concerned, first);
            Raise(concerned, then);
        }

        private void Raise(SkpDeviceType deviceType, DeviceBehavior behavior)
        {
            StateChanged?.Invoke(new UsbChangedEventArgs(deviceType, behavior));
        }

        private static SkpDeviceType Detect()
        {
            switch (Hxzt.YYDeviceInfo.GetDeviceName().ToUpper())
            {
                case "HX":
                case "HXKEY":
                    return SkpDeviceType.HX_SKP;
                case "BW":
                case "BWKEY":
                    return SkpDeviceType.BW_SKP;
                case "UKEY":
                    return SkpDeviceType.Usb;
                default:
                    return SkpDeviceType.None;
            }
        }
    }
}
