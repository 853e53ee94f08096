/*
 * Serializes Vector3 with Newtonsoft.Json as an object with x, y and z. Reading passes the three
 * names to JsonConverterUtil.ReadNumbers and builds the vector from its first three results.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
	/// Writes and reads UnityEngine.Vector3 as {"x","y","z"}.
	public class Vector3JsonConverter : JsonConverter<Vector3>
	{
		private static readonly string[] FIELDS = { "x", "y", "z" };

		public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(value.x);
			writer.WritePropertyName("y");
			writer.WriteValue(value.y);
			writer.WritePropertyName("z");
			writer.WriteValue(value.z);
			writer.WriteEndObject();
		}

		public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			// The casts narrow each number read to float, Vector3's component type.
			return new Vector3((float)f[0], (float)f[1], (float)f[2]);
		}
	}
}
