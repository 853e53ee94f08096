/*
 * append opens the object with "{" on its first call and puts "," before each later pair. ToString
 * adds the closing "}", or gives "{}" if nothing was appended. Each value goes through ToJson,
 * which works recursively through nested collections.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace WELVIVIK
{
	// builds a JSON object: strings, numbers, booleans, enums (as numbers), dictionaries, lists,
	// and other objects by their ToString(), which gives their own JSON
	public class NXPJSONStringBuilder
	{
		private StringBuilder builder = new StringBuilder();

		public NXPJSONStringBuilder append(String key, Object value)
		{
			builder.Append(builder.Length == 0 ? "{" : ",");
			builder.Append(JsonSerializer.Serialize(key)).Append(":").Append(ToJson(value));
			return this;
		}

		private static String ToJson(Object value)
		{
			if (value == null)
				return "null";
			// String must be tested before IConvertible, which string also implements and which
			// would write it unquoted.
			if (value is String)
				return JsonSerializer.Serialize((String)value);
			// Bool must come before IConvertible, where Convert.ToString would give "True" rather
			// than JSON true.
			if (value is bool)
				return (bool)value ? "true" : "false";
			// Enums are IConvertible too, so this test must come first. For example,
			// NPSnsType.NPSnsTwitter is written as 2.
			if (value is Enum)
				return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
			// Invariant culture keeps "." as the decimal separator, so 1.5f is written as 1.5
			// whatever the device locale.
			if (value is IConvertible)
				return Convert.ToString(value, CultureInfo.InvariantCulture);

			StringBuilder b = new StringBuilder();
			// IDictionary is tested before IEnumerable because a dictionary is also enumerable.
			// Keys are written through ToString() and quoted.
			if (value is IDictionary)
			{
				foreach (DictionaryEntry e in (IDictionary)value)
					b.Append(b.Length == 0 ? "{" : ",").Append(JsonSerializer.Serialize(e.Key.ToString())).Append(":").Append(ToJson(e.Value));
				// With no entries b stays empty, so an empty dictionary gives {} and an empty list
				// gives [].
				return b.Length == 0 ? "{}" : b.Append("}").ToString();
			}
			if (value is IEnumerable)
			{
				foreach (Object item in (IEnumerable)value)
					b.Append(b.Length == 0 ? "[" : ",").Append(ToJson(item));
				return b.Length == 0 ? "[]" : b.Append("]").ToString();
			}
			return value.ToString();
		}

		public override String ToString()
		{
			// ToString leaves the builder unchanged, so later appends still extend the same
			// object.
			return builder.Length == 0 ? "{}" : builder.ToString() + "}";
		}
	}
}
