/*
 * Converts non-negative longs to and from strings in radix 36 (digits then A–Z) and radix 31 (its
 * own alphabet). Every public method hands its symbol table to the shared helpers, where the table
 * length is the radix and a symbol's index is its digit value.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public class BaseConverter
	{
		#region Symbols

		const string BASE36_SYMBOLS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		/// <summary>
		/// Letters minus I, L and O, then digits 2 to 9, so 0 and 1 are rejected when decoding.
		/// </summary>
		const string BASE31_SYMBOLS = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";

		#endregion Symbols

		#region Base36

		public static string ToBase36(long value)
		{
			return ToBaseN(BASE36_SYMBOLS, value);
		}

		public static int Base36ToInt(string str)
		{
			return (int)BaseNToLong(BASE36_SYMBOLS, str);
		}

		public static long Base36ToLong(string str)
		{
			return BaseNToLong(BASE36_SYMBOLS, str);
		}

		public static bool IsBase36(string str)
		{
			return IsBaseN(BASE36_SYMBOLS, str);
		}

		#endregion Base36

		#region Base31

		public static string ToBase31(long value)
		{
			return ToBaseN(BASE31_SYMBOLS, value);
		}

		public static int Base31ToInt(string str)
		{
			return (int)BaseNToLong(BASE31_SYMBOLS, str);
		}

		public static long Base31ToLong(string str)
		{
			return BaseNToLong(BASE31_SYMBOLS, str);
		}

		public static bool IsBase31(string str)
		{
			return IsBaseN(BASE31_SYMBOLS, str);
		}

		#endregion Base31

		/// <summary>
		/// Negative input yields null and zero yields the first symbol. Otherwise digits come out
		/// least significant first by modulo and division, then are reversed: in radix 36, 71 % 36
		/// = 35 gives Z and 71 / 36 = 1 gives 1, so the result is 1Z.
		/// </summary>
		private static string ToBaseN(string symbols, long value)
		{
			if (value < 0)
				return null;
			if (value == 0)
				return symbols.Substring(0, 1);

			long radix = symbols.Length;

			List<char> chars = new List<char>();
			while (value != 0)
			{
				chars.Add(symbols[(int)(value % radix)]);
				value /= radix;
			}
			chars.Reverse();

			return new string(chars.ToArray());
		}

		/// <summary>
		/// Uppercases the input so lowercase decodes, multiplies by the radix before adding each
		/// digit, throws on any symbol outside the table, and returns 0 for an empty string.
		/// </summary>
		private static long BaseNToLong(string symbols, string str)
		{
			str = str.ToUpper();

			long radix = symbols.Length;

			long value = 0;
			for (int i = 0; i < str.Length; i++)
			{
				value *= radix;
				int c = symbols.IndexOf(str[i]);
				if (c == -1)
					throw new Exception(string.Format("Input is not Base{0} encoded: {1}", radix, str));
				value += c;
			}
			return value;
		}

		private static bool IsBaseN(string symbols, string str)
		{
			// Runs the same alphabet check without decoding; an empty string counts as valid.
			str = str.ToUpper();
			for (int i = 0; i < str.Length; i++)
			{
				int c = symbols.IndexOf(str[i]);
				if (c == -1)
					return false;
			}
			return true;
		}
	}
}
