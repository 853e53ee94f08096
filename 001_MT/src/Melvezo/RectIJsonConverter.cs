/*
 * Converts RectI to and from a JSON object with its four edge values.
 */
using System;
using Newtonsoft.Json;

namespace Melvezo
{
	/// Writes and reads Melvezo.RectI as {"left","top","right","bottom"}.
	public class RectIJsonConverter : JsonConverter<RectI>
	{
		/// <summary>
		/// ReadJson passes f[0] to f[3] to the constructor in this order, so it must match left,
		/// top, right, bottom.
		/// </summary>
		private static readonly string[] FIELDS = { "left", "top", "right", "bottom" };

		public override void WriteJson(JsonWriter writer, RectI value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("left");
			writer.WriteValue(value.left);
			writer.WritePropertyName("top");
			writer.WriteValue(value.top);
			writer.WritePropertyName("right");
			writer.WriteValue(value.right);
			writer.WritePropertyName("bottom");
			writer.WriteValue(value.bottom);
			writer.WriteEndObject();
		}

		public override RectI ReadJson(JsonReader reader, Type objectType, RectI existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			return new RectI((int)f[0], (int)f[1], (int)f[2], (int)f[3]);
		}
	}
}
