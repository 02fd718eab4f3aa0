/*
 * Reads and saves VerionLogConfig in the file VerionLog.txt, leaving the storage format to
 * NetConfigHelper's ReadConfig and SaveConfig.
 */
using Newtonsoft.Json;
using peldavik.windows.dzfp.Common.Model;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public static class VersionLogHelper
	{
		public static VerionLogConfig GetVerisonLog()
		{
			return NetConfigHelper.ReadConfig<VerionLogConfig>("VerionLog.txt");
		}

		public static void SaveVerisonLog(VerionLogConfig config)
		{
			NetConfigHelper.SaveConfig("VerionLog.txt", config);
		}
	}
}
