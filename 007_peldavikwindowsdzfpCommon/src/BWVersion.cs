namespace peldavik.windows.dzfp.Common
{
	/// <summary>
	/// Enum order sets the values; V5 is 3, not 5. Ordinary is V1 (the data file with no suffix),
	/// under the name other versions give it.
	/// </summary>
	public enum BWVersion
	{
		V1,
		V2,
		V3,
		V5,
		UKey,
		Ordinary = V1
	}
}
