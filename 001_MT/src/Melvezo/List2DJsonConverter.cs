/*
 * Converts any List2D<T> by reflection on its Width, Height and RawList members. Writing emits the
 * two sizes and the flat item list. Reading builds an empty instance, sets the sizes, then copies
 * the parsed items into its RawList.
 */
using Newtonsoft.Json;
using System;
using System.Collections;

namespace Melvezo
{
	/// Writes and reads a List2D<T> as {"Width":w,"Height":h,"Items":[row by row]}.
	public class List2DJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type type)
		{
			return type.IsGenericOf(typeof(List2D<>));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("Width");
			writer.WriteValue(Reflection.Get(value, "Width"));
			writer.WritePropertyName("Height");
			writer.WriteValue(Reflection.Get(value, "Height"));
			writer.WritePropertyName("Items");
			serializer.Serialize(writer, Reflection.Get(value, "RawList"));
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			// Needs a parameterless constructor; the fresh instance's RawList lends only its type
			// when Items is deserialized.
			object result = Activator.CreateInstance(objectType);
			int width = 0, height = 0;
			IList items = null;
			while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
			{
				var name = (string)reader.Value;
				reader.Read();
				if (name == "Width") width = Convert.ToInt32(reader.Value);
				else if (name == "Height") height = Convert.ToInt32(reader.Value);
				else if (name == "Items") items = (IList)serializer.Deserialize(reader, Reflection.Get(result, "RawList").GetType());
				else reader.Skip();
			}

			// Sizes are applied after the whole object has been read, so the order of properties
			// in the JSON does not matter; a missing Width or Height stays 0.
			Reflection.Set(result, "Width", width);
			Reflection.Set(result, "Height", height);
			var rawList = (IList)Reflection.Get(result, "RawList");
			// Copies only up to the shorter of the two lists, e.g. 6 parsed items into a RawList
			// of 4 keep the first 4.
			for (int i = 0; items != null && i < items.Count && i < rawList.Count; ++i)
				rawList[i] = items[i];
			return result;
		}
	}
}
