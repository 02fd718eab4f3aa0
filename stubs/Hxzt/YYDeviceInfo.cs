// Stand-in for Hxzt.YYDeviceInfo: which tax device is present, read from the setting HXZT_DEVICE.
using System.Collections.Generic;
using StandIn;

namespace Hxzt
{
    public static class YYDeviceInfo
    {
        /// <summary>
        /// HX, BW, UKEY, HXKEY or BWKEY; "error" when no device is present.
        /// </summary>
        public static string GetDeviceName()
        {
            var device = Device.Current;
            return device.IsPresent ? device.Kind : "error";
        }

        public static List<DeviceType> EnumDevices()
        {
            var devices = new List<DeviceType>();
            switch (GetDeviceName())
            {
                case "HX":
                case "HXKEY":
                    devices.Add(DeviceType.HX);
                    break;
                case "BW":
                case "BWKEY":
                    devices.Add(DeviceType.BW);
                    break;
                case "UKEY":
                    devices.Add(DeviceType.UKey);
                    break;
            }
            return devices;
        }
    }
}
