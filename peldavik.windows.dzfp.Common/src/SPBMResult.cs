/*
 * Outcome codes: OK is 0 and the rest count up in order.
 */
namespace peldavik.windows.dzfp.Common
{
	public enum SPBMResult
	{
		OK,
		BWFalse,
		HXFasle,
		HXUpdate,
		NullDeviceType,
		ReInstall
	}
}
