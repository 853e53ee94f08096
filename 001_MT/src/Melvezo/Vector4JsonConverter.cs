/*
 * Converts Vector4 to and from Newtonsoft.Json objects with number properties x, y, z and w.
 * Writing emits the four properties in that order. Reading gives the FIELDS names to
 * JsonConverterUtil.ReadNumbers and builds the vector from the first four numbers returned, each
 * cast to float.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
	/// Writes and reads UnityEngine.Vector4 as {"x","y","z","w"}.
	public class Vector4JsonConverter : JsonConverter<Vector4>
	{
		private static readonly string[] FIELDS = { "x", "y", "z", "w" };

		public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(value.x);
			writer.WritePropertyName("y");
			writer.WriteValue(value.y);
			writer.WritePropertyName("z");
			writer.WriteValue(value.z);
			writer.WritePropertyName("w");
			writer.WriteValue(value.w);
			writer.WriteEndObject();
		}

		public override Vector4 ReadJson(JsonReader reader, Type objectType, Vector4 existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			return new Vector4((float)f[0], (float)f[1], (float)f[2], (float)f[3]);
		}
	}
}
