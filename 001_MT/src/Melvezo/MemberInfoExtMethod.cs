/*
 * Extension methods that read, write and describe fields and properties through a plain
 * MemberInfo, and look up attributes on it. Each method tests the member's concrete kind with
 * as-casts in turn. It then hands the work to the matching FieldInfo, PropertyInfo or MethodBase
 * member.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;

namespace Melvezo
{
	// Fields and properties handled alike, and attribute look-ups.
	public static class MemberInfoExtMethod
	{
		/// <summary>
		/// Returns null when the attribute is absent, and Attribute.GetCustomAttribute throws
		/// AmbiguousMatchException when several instances are applied.
		/// </summary>
		public static T GetAttribute<T>(this MemberInfo info, bool inherit = true) where T : Attribute
		{
			return (T)Attribute.GetCustomAttribute(info, typeof(T), inherit);
		}

		public static bool HasAttribute<T>(this MemberInfo info, bool inherit = true) where T : Attribute
		{
			return Attribute.IsDefined(info, typeof(T), inherit);
		}

		// The type of a field or a property; null for other members.
		public static Type GetFieldOrPropertyType(this MemberInfo info)
		{
			var field = info as FieldInfo;
			if (field != null)
				return field.FieldType;
			var property = info as PropertyInfo;
			return property != null ? property.PropertyType : null;
		}

		/// <summary>
		/// Events and other members that are not a field, property, method or constructor count as
		/// not static.
		/// </summary>
		public static bool IsStatic(this MemberInfo info)
		{
			var field = info as FieldInfo;
			if (field != null)
				return field.IsStatic;
			var property = info as PropertyInfo;
			if (property != null)
				return property.IsStatic();
			var method = info as MethodBase;
			return method != null && method.IsStatic;
		}

		public static object GetValue(this MemberInfo info, object obj)
		{
			var field = info as FieldInfo;
			if (field != null)
				return field.GetValue(obj);
			// Anything that is not a field is cast to PropertyInfo, so a method or event throws
			// InvalidCastException here.
			return ((PropertyInfo)info).GetValue(obj, null);
		}

		/// <summary>
		/// Uses the same field-or-property split as GetValue, so other members fail the same cast.
		/// </summary>
		public static void SetValue(this MemberInfo info, object obj, object value)
		{
			var field = info as FieldInfo;
			if (field != null)
				field.SetValue(obj, value);
			else
				((PropertyInfo)info).SetValue(obj, value, null);
		}

		// "Type DeclaringType.Name" for log lines.
		[Pure]
		public static string DumpString(this MemberInfo info)
		{
			var property = info as PropertyInfo;
			if (property != null)
				return property.DumpString();
			var method = info as MethodInfo;
			if (method != null)
				return method.DumpString();

			// Fields, constructors and other members reach this path; the type is null for all but
			// fields, and that part is then left out.
			var type = info.GetFieldOrPropertyType();
			var prefix = info.IsStatic() ? "static " : string.Empty;
			var declaring = info.DeclaringType != null ? info.DeclaringType.GetCodableName() + "." : string.Empty;
			return prefix + (type != null ? type.GetCodableName() + " " : string.Empty) + declaring + info.Name;
		}
	}
}
