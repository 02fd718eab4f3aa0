/*
 * BW, HX and UKey take 0 to 2; UnKnown is fixed at 100.
 */
namespace peldavik.windows.dzfp.Common
{
	public enum DeviceType
	{
		BW,
		HX,
		UKey,
		UnKnown = 100
	}
}
