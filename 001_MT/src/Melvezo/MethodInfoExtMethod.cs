/*
 * Builds a one-line signature of a method for debug output. An optional "static " prefix comes
 * first, then the return type, declaring type, name and parameter types, each named by
 * GetCodableName.
 */
using System.Reflection;
using System.Text;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class MethodInfoExtMethod
	{
		/// "RetType DeclaringType.Name(ArgType, ...)" 형태의 디버그 문자열.
		[Pure]
		public static string DumpString(this MethodInfo info)
		{
			var sb = new StringBuilder();
			if (info.IsStatic)
			{
				sb.Append("static ");
			}

			// GetCodableName is called without namespaceToOmit, so no namespace is ever printed: a
			// System.Collections.Generic.List<int> return prints as "List<int>".
			sb.Append(info.ReturnType.GetCodableName());
			sb.Append(' ');
			sb.Append(info.DeclaringType.GetCodableName());
			sb.Append('.');
			sb.Append(info.Name);
			sb.Append('(');
			var parameters = info.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i != 0)
				{
					sb.Append(", ");
				}
				sb.Append(parameters[i].ParameterType.GetCodableName());
			}
			sb.Append(')');
			return sb.ToString();
		}
	}
}
