/*
 * Counts the devices reported by YYDeviceInfo.EnumDevices, logs their types, and reports whether
 * at most one is present.
 */
using Hxzt;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class CheckDeveiceHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static bool CheckDeveiceNumer()
        {
            List<Hxzt.DeviceType> devicetypes = YYDeviceInfo.EnumDevices();
            StringBuilder sb = new StringBuilder();
            sb.Append("获取到的设备类型为:");
            foreach (Hxzt.DeviceType devicetype in devicetypes)
            {
                sb.Append(devicetype.ToString()+"  ");
            }
            logger.Info(sb);
            // Two or more devices give false; zero or one gives true.
            if (devicetypes.Count >= 2)
            {
                return false;
            }
            else
                return true;
        }
    }
}
