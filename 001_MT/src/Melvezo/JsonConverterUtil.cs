/*
 * Reads a flat object of numbers into an array indexed like names, and stops on the closing brace.
 * Unknown properties are skipped, and absent ones stay 0.
 */
using System;
using Newtonsoft.Json;

namespace Melvezo
{
	/// Shared reading of the small value converters: an object of named numbers.
	public static class JsonConverterUtil
	{
		public static double[] ReadNumbers(JsonReader reader, string[] names)
		{
			var values = new double[names.Length];
			if (reader.TokenType != JsonToken.StartObject)
				throw new JsonSerializationException("Expected an object at " + reader.Path);

			while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
			{
				var index = Array.IndexOf(names, (string)reader.Value);
				reader.Read();
				// Example: names ["x","y"] with {"y":2,"z":5} give [0, 2].
				if (0 <= index)
					values[index] = Convert.ToDouble(reader.Value);
				else
					reader.Skip();
			}
			return values;
		}
	}
}
