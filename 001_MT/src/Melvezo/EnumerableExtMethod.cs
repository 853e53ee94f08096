/*
 * Joins the items' text with a separator between them.
 */
using System.Collections.Generic;
using System.Text;

namespace Melvezo
{
	public static class EnumerableExtMethod
	{
		/// The items' ToString() joined by separator.
		public static string DumpString<T>(this IEnumerable<T> items, string separator = ", ")
		{
			var sb = new StringBuilder();
			foreach (var item in items)
			{
				// The separator depends on text length, so ["", "a"] gives "a", not ", a".
				if (sb.Length != 0)
					sb.Append(separator);
				sb.Append(item);
			}
			return sb.ToString();
		}
	}
}
