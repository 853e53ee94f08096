/*
 * Serializes Vector2 with Newtonsoft.Json as an object with x, then y. Reading hands the field
 * names to JsonConverterUtil.ReadNumbers and builds the vector from its first two results.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
	/// Writes and reads UnityEngine.Vector2 as {"x":..,"y":..}.
	public class Vector2JsonConverter : JsonConverter<Vector2>
	{
		private static readonly string[] FIELDS = { "x", "y" };

		public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(value.x);
			writer.WritePropertyName("y");
			writer.WriteValue(value.y);
			writer.WriteEndObject();
		}

		public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			// Each number read is cast to float, Vector2's component type.
			return new Vector2((float)f[0], (float)f[1]);
		}
	}
}
