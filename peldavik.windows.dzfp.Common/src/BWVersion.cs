namespace peldavik.windows.dzfp.Common
{
	/// <summary>
	/// Enum order sets the values; V5 is 3, not 5. V1 is the data file with no suffix.
	/// </summary>
	public enum BWVersion
	{
		V1,
		V2,
		V3,
		V5,
		UKey
	}
}
