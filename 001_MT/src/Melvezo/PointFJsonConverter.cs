/*
 * Converts PointF to and from a JSON object with x and y members.
 */
using System;
using Newtonsoft.Json;

namespace Melvezo
{
	/// Writes and reads Melvezo.PointF as {"x":..,"y":..}.
	public class PointFJsonConverter : JsonConverter<PointF>
	{
		/// <summary>
		/// The order matters because ReadJson takes f[0] as x and f[1] as y.
		/// </summary>
		private static readonly string[] FIELDS = { "x", "y" };

		public override void WriteJson(JsonWriter writer, PointF value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(value.x);
			writer.WritePropertyName("y");
			writer.WriteValue(value.y);
			writer.WriteEndObject();
		}

		public override PointF ReadJson(JsonReader reader, Type objectType, PointF existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			return new PointF((float)f[0], (float)f[1]);
		}
	}
}
