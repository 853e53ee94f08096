/*
 * Reflection helpers over Type: C#-style type names and quick tests for container kinds,
 * inheritance and equality. GetCodableName fills a StringBuilder through the recursive
 * AppendCodableName. That method tries keyword aliases, then arrays, then nested types, then
 * generic argument lists, and recurses for element, outer and argument types.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Melvezo
{
	public static class TypeExtMethod
	{
		/// <summary>
		/// Maps the runtime types of the C# built-in aliases to their keywords, so typeof(int)
		/// prints "int" rather than "Int32".
		/// </summary>
		static readonly Dictionary<Type, string> keywords = new Dictionary<Type, string>
		{
			{ typeof(void), "void" }, { typeof(object), "object" }, { typeof(string), "string" },
			{ typeof(bool), "bool" }, { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" },
			{ typeof(short), "short" }, { typeof(ushort), "ushort" }, { typeof(int), "int" },
			{ typeof(uint), "uint" }, { typeof(long), "long" }, { typeof(ulong), "ulong" },
			{ typeof(float), "float" }, { typeof(double), "double" }, { typeof(decimal), "decimal" },
			{ typeof(char), "char" },
		};

		// The type as written in C#: "List<int>", "Outer.Inner", "int[]"; namespaces left out
		// except those of types outside namespaceToOmit when it is given.
		public static string GetCodableName(this Type type, string namespaceToOmit = null)
		{
			var sb = new StringBuilder();
			AppendCodableName(sb, type, namespaceToOmit);
			return sb.ToString();
		}

		/// <summary>
		/// Returns true for baseType itself, which Type.IsSubclassOf alone reports as false.
		/// </summary>
		public static bool IsSubclassOfInclusive(this Type type, Type baseType)
		{
			return type == baseType || type.IsSubclassOf(baseType);
		}

		public static bool HasInterface<T>(this Type type)
		{
			return typeof(T).IsAssignableFrom(type);
		}

		public static bool IsGenericOf(this Type type, Type genericDefinition)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition;
		}

		public static bool IsList(this Type type)
		{
			return type.IsGenericOf(typeof(List<>));
		}

		public static bool IsHashSet(this Type type)
		{
			return type.IsGenericOf(typeof(HashSet<>));
		}

		public static bool IsDictionary(this Type type)
		{
			return type.IsGenericOf(typeof(Dictionary<,>));
		}

		public static bool IsContainer(this Type type)
		{
			return type.IsArray || type.IsList() || type.IsHashSet() || type.IsDictionary();
		}

		// Element type of an array, a List<T> or a HashSet<T>.
		public static Type GetElementTypeEx(this Type type)
		{
			// For a Dictionary<K, V> this gives K, the first generic argument. For a type that is
			// neither an array nor generic it gives null.
			return type.IsArray ? type.GetElementType() : type.GetGenericElementType(0);
		}

		public static Type GetGenericElementType(this Type type, int index)
		{
			var args = type.GetGenericArguments();
			return index < args.Length ? args[index] : null;
		}

		public static bool IsEqualsOverrided(this Type type)
		{
			// Finds the public Equals(object); if object or ValueType declares it, the type only
			// inherits the default equality.
			var method = type.GetMethod("Equals", new[] { typeof(object) });
			return method != null && method.DeclaringType != typeof(object) && method.DeclaringType != typeof(ValueType);
		}

		public static bool IsEquatable(this Type type)
		{
			return typeof(IEquatable<>).MakeGenericType(type).IsAssignableFrom(type);
		}


		static void AppendCodableName(StringBuilder sb, Type type, string namespaceToOmit)
		{
			string keyword;
			if (keywords.TryGetValue(type, out keyword))
			{
				sb.Append(keyword);
				return;
			}

			if (type.IsArray)
			{
				AppendCodableName(sb, type.GetElementType(), namespaceToOmit);
				// Rank 1 adds no comma: int[] prints "int[]", and a two-dimensional int array
				// prints "int[,]".
				sb.Append('[').Append(',', type.GetArrayRank() - 1).Append(']');
				return;
			}

			// Generic parameters are excluded because their DeclaringType is the type that
			// declares them, which would otherwise print T as "Outer.T".
			if (type.IsNested && !type.IsGenericParameter)
			{
				var declaring = type.DeclaringType;
				// A nested type in a generic outer lists the outer's arguments first among its
				// own, and its DeclaringType is the open definition. So for Outer<int>.Inner the
				// outer is closed with int, which prints "Outer<int>.Inner".
				if (declaring.IsGenericTypeDefinition && !type.IsGenericTypeDefinition)
				{
					var outerArgs = new Type[declaring.GetGenericArguments().Length];
					Array.Copy(type.GetGenericArguments(), outerArgs, outerArgs.Length);
					declaring = declaring.MakeGenericType(outerArgs);
				}
				AppendCodableName(sb, declaring, namespaceToOmit);
				sb.Append('.');
			}
			else if (namespaceToOmit != null && !type.Namespace.IsNullOrEmpty() && type.Namespace != namespaceToOmit)
			{
				sb.Append(type.Namespace).Append('.');
			}

			var name = type.Name;
			int tick = name.IndexOf('`');
			sb.Append(tick < 0 ? name : name.Substring(0, tick));

			if (type.IsGenericType)
			{
				var args = type.GetGenericArguments();
				// The outer's arguments were already printed with the outer type, so only the
				// nested type's own arguments follow. Outer<int>.Inner<string> gets "<string>"
				// after "Inner".
				int skip = type.IsNested ? type.DeclaringType.GetGenericArguments().Length : 0;
				if (skip < args.Length)
				{
					sb.Append('<');
					for (int i = skip; i < args.Length; i++)
					{
						if (i != skip)
							sb.Append(", ");
						AppendCodableName(sb, args[i], namespaceToOmit);
					}
					sb.Append('>');
				}
			}
		}
	}
}
