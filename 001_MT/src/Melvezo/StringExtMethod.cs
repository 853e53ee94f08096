/*
 * Adds string helpers for bool and number parsing with fallback defaults, quote wrapping and
 * stripping, index-based cutting and splitting, padding, and line measurement. Slice by character
 * calls Slice by position, SliceWithTrim wraps both, and ExtractSurrounded relies on Mid. The To*
 * parsers return the supplied default instead of throwing on bad text, while the enum, generic and
 * vector conversions hand off to StringConv and ConvertEx.
 */
using System;
using System.Text;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class StringExtMethod
	{
		[ContractAnnotation("str:null => true")]
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}

		public static bool IsBoolString(this string str)
		{
			return IsBoolTrueString(str) || IsBoolFalseString(str);
		}

		public static bool IsBoolTrueString(this string str)
		{
			// Only these three exact spellings count, whereas ToBool accepts any casing through
			// bool.TryParse, so "tRuE" passes ToBool but not this check.
			return str == "True" || str == "true" || str == "TRUE";
		}
		
		public static bool IsBoolFalseString(this string str)
		{
			return str == "False" || str == "false" || str == "FALSE";
		}

		public static bool IgnoreCaseEqual(this string lhs, string rhs)
		{
			return string.Equals(lhs, rhs, StringComparison.OrdinalIgnoreCase);
		}

		public static int IgnoreCaseCompare(this string lhs, string rhs)
		{
			return string.Compare(lhs, rhs, StringComparison.OrdinalIgnoreCase);
		}

		public static int LineCount(this string str)
		{
			// Starting at 1 makes a string without a newline, even an empty one, one line; "\r\n"
			// counts once through its '\n'.
			var count = 1;
			for (var i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					count = count + 1;
				}
			}
			return count;
		}

		public static int MaxLineCharacterCount(this string str)
		{
			var max = 0;
			var cnt = 0;
			for (var i = 0; i < str.Length; i++)
			{
				char c = str[i];
				// Carriage returns are skipped so Windows line endings add no width; the last line
				// has no closing '\n', so Math.Max after the loop still counts it, e.g.
				// "ab\r\ncde" gives 3.
				if (c == '\r')
				{
					continue;
				}

				if (c == '\n')
				{
					if (max < cnt)
					{
						max = cnt;
					}

					cnt = 0;
					continue;
				}

				cnt = cnt + 1;
			}
			return Math.Max(max, cnt);
		}
		
		public static bool ToBool(this string text, bool defaultValue)
		{
			if (bool.TryParse(text, out var result))
				return result;
			return defaultValue;
		}

		public static bool IsBoolFormat(this string text)
		{
			return bool.TryParse(text, out _);
		}
		
		public static int ToInt(this string text, int defaultValue = 0)
		{
			if (int.TryParse(text, out var result))
				return result;
			return defaultValue;
		}
		
		public static bool IsIntFormat(this string text)
		{
			return int.TryParse(text, out _);
		}

		public static long ToLong(this string text, long defaultValue = 0)
		{
			if (long.TryParse(text, out var result))
				return result;
			return defaultValue;
		}

		public static float ToFloat(this string text, float defaultValue = 0f)
		{
			if (float.TryParse(text, out var result))
				return result;
			return defaultValue;
		}
		
		public static bool IsFloatFormat(this string text)
		{
			return float.TryParse(text, out _);
		}
		
		public static double ToDouble(this string text, double defaultValue)
		{
			if (double.TryParse(text, out var result))
				return result;
			return defaultValue;
		}
		
		public static bool IsDoubleFormat(this string text)
		{
			return double.TryParse(text, out _);
		}

		public static string EllipsisReduce(this string str, int limitLength)
		{
			if (str.Length <= limitLength)
				return str;

			// The dots count toward limitLength: "abcdefgh" with 6 becomes "abc...".
			return str.Substring(0, limitLength - 3) + "...";
		}

		public static string DecorateQuote(this string str, char q = '"')
		{
			return q + str + q;
		}
		
		public static string DecorateQuote(this string str, string q)
		{
			return q + str + q;
		}
		
		public static bool IsQuoted(this string str, char q)
		{
			// A single character would be both first and last, so two are required to form a pair.
			if (str.Length < 2)
			{
				return false;
			}
			return str[0] == q && str[str.Length-1] == q;
		}

		public static string UndecorateQuote(this string str, char q)
		{
			return IsQuoted(str, q) ? str.Substring(1, str.Length-2) : str;
		}
		
		public static string UndecorateQuote(this string str)
		{
			// Strips one pair of double or single quotes; mismatched ends such as 'abc" stay as
			// they are.
			return IsQuoted(str, '"') || IsQuoted(str, '\'') ? str.Substring(1, str.Length-2) : str;
		}

		public static string Truncate(this string str, int length)
		{
			return str.Length <= length ? str : str.Substring(0, length);
		}

		public static string FromLeft(this string str, int length)
		{
			return str.Length < length ? str : str.Substring(0, length);
		}

		public static string FromRight(this string str, int length)
		{
			// Keeps the last length characters, so "abcdef" with 2 gives "ef", or the whole string
			// when it is shorter.
			return str.Length < length ? str : str.Substring(str.Length-length, length);
		}

		
		[Pure]
		public static string Mid(this string str, int fromIndex, int toIndex)
		{
			// toIndex is exclusive and clipped to the end: "abcdef" with Mid(1, 3) is "bc", Mid(2,
			// 10) is "cdef", and a fromIndex at or past the end gives "".
			if (str.Length < fromIndex+1)
				return string.Empty;
			if (str.Length < toIndex)
				return str.Substring(fromIndex, str.Length-fromIndex);
			
			return str.Substring(fromIndex, toIndex-fromIndex);
		}
		
		public static string SubstringByIndex(this string str, int startIndex, int endIndex)
		{
			return str.Substring(startIndex, endIndex-startIndex);
		}
		
		public static bool Slice(this string str, int pos, out string forepart, out string backpart)
		{
			forepart = str;
			backpart = string.Empty;
			
			// The character at pos goes into neither part, so "key=val" at 3 gives "key" and
			// "val"; a pos past the end returns false with forepart left as the whole string, and
			// a pos on the last character leaves backpart empty.
			if (str.Length < pos+1)
				return false;
			
			forepart = str.Substring(0, pos);
			
			if (pos+2 <= str.Length)
				backpart = str.Substring(pos+1);
			
			return true;
		}
		
		public static bool Slice(this string str, char c, out string forepart, out string backpart)
		{
			forepart = str;
			backpart = string.Empty;

			// Splits at the first occurrence, so "a=b=c" gives "a" and "b=c".
			var pos = str.IndexOf(c);
			if (pos == -1)
				return false;

			return Slice(str, pos, out forepart, out backpart);
		}
		
		public static bool SliceWithTrim(this string str, int pos, out string forepart, out string backpart)
		{
			if (Slice(str, pos, out forepart, out backpart))
			{
				forepart = forepart.Trim();
				backpart = backpart.Trim();
				return true;
			}
			return false;
		}
		
		public static bool SliceWithTrim(this string str, char c, out string forepart, out string backpart)
		{
			if (Slice(str, c, out forepart, out backpart))
			{
				forepart = forepart.Trim();
				backpart = backpart.Trim();
				return true;
			}
			
			return false;
		}

		public static string ExtractSurrounded(this string str, char c)
		{
			var p1 = str.IndexOf(c);
			if (p1 == -1)
				return string.Empty;
			
			// Takes the text between the first and last occurrence, so "x|ab|y" with '|' yields
			// "ab"; one occurrence or none gives "".
			var p2 = str.LastIndexOf(c);
			if (p2 == p1)
				return string.Empty;

			return str.Mid(p1+1, p2);
		}

		public static string RemovePrefix(this string str, string prefix)
		{
			if (str.StartsWith(prefix))
				return str.Substring(prefix.Length);
			return str;
		}

		public static string RemoveSuffix(this string str, string suffix)
		{
			if (str.EndsWith(suffix))
				return str.Substring(0, str.Length - suffix.Length);
			return str;
		}
		
		public static string Repeat(this string str, int count)
		{
			var sb = new StringBuilder();
			// A count of zero or less gives an empty string.
			for (var i = 0; i < count; ++i)
			{
				sb.Append(str);
			}
			return sb.ToString();
		}

		public static string LineDecorate(this string str, char c, int count, int forePartLength = 4)
		{
			if (str.IsNullOrEmpty())
				return new StringBuilder().Append(c, count).ToString();

			var strLength = str.Length;
			if (count <= strLength)
				return str;

			// With c '=' and the default forePartLength 4, "Title" with count 7 gives "==Title",
			// with 20 gives "====Title" followed by eleven '=', and with 5 or less comes back
			// unchanged.
			if (count <= forePartLength + strLength)
				return new StringBuilder().Append(c, count - strLength).Append(str).ToString();

			return new StringBuilder().Append(c, forePartLength).Append(str)
				.Append(c, count - strLength - forePartLength).ToString();
		}

		[ContractAnnotation("str:null => false")]
		public static bool IsNotNullOrEmpty(this string str)
		{
			return !string.IsNullOrEmpty(str);
		}

		public static T ToEnum<T>(this string str, bool ignoreCase = false) where T : struct
		{
			return StringConv.ToEnum<T>(str, ignoreCase);
		}

		/// str as a T (number, bool, enum name; see StringConv.To); default(T) when it names no enum value.
		public static T Parse<T>(this string str)
		{
			object v = StringConv.To(typeof(T), str);
			// A null result becomes default(T), since casting null to a value-type T would throw.
			return (v != null) ? (T)v : default(T);
		}

		/// "x, y" (see ConvertEx).
		public static UnityEngine.Vector2 ToVector2(this string str)
		{
			return ConvertEx.ToVector2(str);
		}

		public static UnityEngine.Vector3 ToVector3(this string str)
		{
			return ConvertEx.ToVector3(str);
		}

		public static UnityEngine.Vector4 ToVector4(this string str)
		{
			return ConvertEx.ToVector4(str);
		}

		public static UnityEngine.Quaternion ToQuaternion(this string str)
		{
			return ConvertEx.ToQuaternion(str);
		}
	}
}
