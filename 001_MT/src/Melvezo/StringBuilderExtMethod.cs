/*
 * Appends or prepends text in place and returns the same builder so calls can be chained.
 */
using System.Text;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class StringBuilderExtMethod
	{
		[Pure]
		public static StringBuilder AppendWithSeprator(this StringBuilder sb, string separator, string content)
		{
			if (0 < sb.Length) sb.Append(separator);
			sb.Append(content);
			return sb;
		}
		
		public static StringBuilder Indent(this StringBuilder sb, int indentCount, int indentSize = 1)
		{
			sb.Append(' ', indentCount * indentSize);
			return sb;
		}

		public static StringBuilder InsertHierarchyPrefix(this StringBuilder sb, string prefix, char separator = '/')
		{
			// Inserting prefix.Length + 1 spaces makes room, then the loop and separator overwrite
			// them: "abc" with prefix "x" becomes "x/abc".
			sb.Insert(0, " ", prefix.Length + 1); // 일단 버퍼사이즈 키우고

			for (var i = 0; i < prefix.Length; i++)
			{
				sb[i] = prefix[i];
			}
			
			sb[prefix.Length] = separator;
			return sb;
		}
	}
}
