/*
 * Serializes a BiDictionary as a JSON object with two properties. These hold its two internal
 * dictionaries, which are read and written by reflection under the names FirstToSecond and
 * SecondToFirst.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public class BiDictionaryJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type type)
		{
			bool isBiDictionary = type.IsGenericOf(typeof(BiDictionary<,>));
			return isBiDictionary;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			object firstToSecond = Reflection.Get(value, "FirstToSecond");
			object secondToFirst = Reflection.Get(value, "SecondToFirst");

			writer.WriteStartObject();
			writer.WritePropertyName("FirstToSecond");
			serializer.Serialize(writer, firstToSecond);
			writer.WritePropertyName("SecondToFirst");
			serializer.Serialize(writer, secondToFirst);
			writer.WriteEndObject();
		}

		/// <summary>
		/// Reading depends on the exact layout that WriteJson produces. The first two Read calls
		/// step past the object start and the first property name. The next two step past the end
		/// of the first dictionary and the second name. The last steps past the end of the second
		/// dictionary. Properties are taken by position, not matched by name.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object result = Activator.CreateInstance(objectType);

			Type[] genericArguments = objectType.GetGenericArguments();
			Type firstType = genericArguments[0];
			Type secondType = genericArguments[1];

			reader.Read();
			reader.Read();

			object firstToSecond = serializer.Deserialize(reader, typeof(Dictionary<,>).MakeGenericType(firstType, secondType));

			reader.Read();
			reader.Read();

			object secondToFirst = serializer.Deserialize(reader, typeof(Dictionary<,>).MakeGenericType(secondType, firstType));

			reader.Read();

			Reflection.Set(result, "FirstToSecond", firstToSecond);
			Reflection.Set(result, "SecondToFirst", secondToFirst);

			return result;
		}
	}
}
