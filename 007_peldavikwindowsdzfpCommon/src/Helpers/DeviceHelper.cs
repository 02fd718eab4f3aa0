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
                    return DeviceType.YYKP;
                case "BW":
                    return DeviceType.BWKP;
                case "UKEY":
                    return DeviceType.USBKEY;
                default:
                    return DeviceType.UnKnown;
            }
        }
    }
}
