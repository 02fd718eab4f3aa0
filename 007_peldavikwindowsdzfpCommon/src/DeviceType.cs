namespace peldavik.windows.dzfp.Common
{
	/// <summary>
	/// UnKnown is fixed at 100, so later members can be added without shifting it. BWKP, YYKP and
	/// USBKEY are the names other versions give the same families.
	/// </summary>
	public enum DeviceType
	{
		BW,
		HX,
		UKey,
		UnKnown = 100,
		BWKP = BW,
		YYKP = HX,
		USBKEY = UKey
	}
}
