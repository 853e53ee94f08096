/*
 * Converts UnityEngine.Quaternion to and from a JSON object with x, y, z and w members. Components
 * are written as stored, without normalizing.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
	/// Writes and reads UnityEngine.Quaternion as {"x","y","z","w"}.
	public class QuaternionJsonConverter : JsonConverter<Quaternion>
	{
		/// <summary>
		/// ReadJson reads f[0] to f[3] in this order as x, y, z and w, which is also the order the
		/// Quaternion constructor takes.
		/// </summary>
		private static readonly string[] FIELDS = { "x", "y", "z", "w" };

		public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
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

		public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var f = JsonConverterUtil.ReadNumbers(reader, FIELDS);
			return new Quaternion((float)f[0], (float)f[1], (float)f[2], (float)f[3]);
		}
	}
}
