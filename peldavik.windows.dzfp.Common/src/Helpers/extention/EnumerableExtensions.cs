/*
 * Adds an Append extension that yields the source and then the given items, lazily through Concat.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace peldavik.windows.dzfp.Common.Helpers.extention
{
	public static class EnumerableExtensions
	{
		public static IEnumerable<object> Append(this IEnumerable<object> source, params object[] tail)
		{
			return source.Concat(tail);
		}
	}
}
