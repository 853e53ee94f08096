/*
 * Converts PointI to and from a JSON object with x and y members.
 */
using System;
using Newtonsoft.Json;

namespace Melvezo
{
	/// Writes and reads Melvezo.PointI as {"x":..,"y":..}.
	public class PointIJsonConverter : JsonConverter<PointI>
	{
		/// <summary>
		/// ReadJson takes f[0] as x and f[1] as y, so this order must stay.
		/// </summary>
		private static readonly string[] FIELDS = { "x", "y" };

		public override void WriteJson(JsonWriter writer, PointI value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(value.x);
			writer.WritePropertyName("y");
			writer.WriteValue(value.y);
			writer.WriteEndObject();
		}

		public override PointI ReadJson(JsonReader reader, Type objectType, PointI existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			return new PointI((int)f[0], (int)f[1]);
		}
	}
}
