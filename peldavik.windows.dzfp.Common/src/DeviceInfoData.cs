/*
 * Groups a device type and directory with several string fields and a bOK flag.
 */
namespace peldavik.windows.dzfp.Common
{
	public struct DeviceInfoData
	{
		public DeviceType Type;

		public string Directory;

		public string FLBMBBH;

		public string SKPBH;

		public string NSRSBH;

		public string HXMachineNumber;

		public bool bOK;
	}
}
