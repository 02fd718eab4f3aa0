/*
 * Two HX versions: V2 is 0 and V3 is 1.
 */
namespace peldavik.windows.dzfp.Helpers
{
	public enum HxVersion
	{
		V2,
		V3
	}
}
