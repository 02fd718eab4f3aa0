/*
 * Maps the device name string reported by YYDeviceInfo to a DeviceType value and logs it. Matching
 * is exact and case-sensitive, and any other name, including null, gives DeviceType.UnKnown.
 */
using Hxzt;
using NLog;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class DeviceHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static DeviceType GetDeviceType()
        {
            var devicename = YYDeviceInfo.GetDeviceName();
            logger.Info("获取到的设备类型为" + devicename);
            switch (devicename)
            {
                case "HX":
                    return DeviceType.HX;
                case "BW":
                    return DeviceType.BW;
                case "UKEY":
                    return DeviceType.UKey;
                default:
                    return DeviceType.UnKnown;
            }
        }
    }
}
