/*
 * Formats a property as a declaration-like string and tells whether its accessor is static or
 * virtual.
 */
using System.Reflection;
using System.Text;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class PropertyInfoExtMethod
	{
		
		public static bool IsStatic(this PropertyInfo info)
		{
			// Inspects the getter when one exists, otherwise the setter; nonpublic accessors are
			// included.
			var method = info.CanRead ? info.GetGetMethod(true) : info.GetSetMethod(true);
			return method.IsStatic;
		}
		
		public static bool IsVirtual(this PropertyInfo info)
		{
			var method = info.CanRead ? info.GetGetMethod(true) : info.GetSetMethod(true);
			return method.IsVirtual;
		}
		
		[Pure]
		public static string DumpString(this PropertyInfo info)
		{
			var sb = new StringBuilder();
			if (info.IsStatic())
			{
				sb.Append("static ");
			}

			sb.Append(info.PropertyType.GetCodableName());
			sb.Append(' ');
			sb.Append(info.DeclaringType.GetCodableName());
			sb.Append('.');
			sb.Append(info.Name);
			sb.Append(" {");
			// The accessor list follows the name, so a read-write property ends in " {get; set;
			// }".
			if (info.CanRead)
			{
				sb.Append("get; ");
			}
			if (info.CanWrite)
			{
				sb.Append("set; ");
			}
			sb.Append('}');
			return sb.ToString();
		}
	}
}
