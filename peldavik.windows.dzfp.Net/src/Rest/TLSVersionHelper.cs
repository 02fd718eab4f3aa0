/*
 * Enables every protocol the running framework defines in SecurityProtocolType by OR-ing all enum
 * values into ServicePointManager.SecurityProtocol. That setting is process-wide, so it applies to
 * every later connection, and NetHelper calls it before most requests. The combined values are
 * logged each time.
 */
using System;
using System.Linq;
using System.Net;

namespace peldavik.windows.dzfp.Net.Rest
{
    public static class TLSVersionHelper
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public static void SetTlsVersion()
        {
            int[] securityProtocolTypeValues = (Enum.GetValues(typeof(SecurityProtocolType)) as int[]);
            logger.Info("该TLS版本为"+ string.Join(",", securityProtocolTypeValues));
            int allTlsTypeValues = securityProtocolTypeValues[0];
            for (var i = 0; i < securityProtocolTypeValues.Length; i++)
            {
                allTlsTypeValues |= securityProtocolTypeValues[i];
            }
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)allTlsTypeValues;
        }
    }
}
