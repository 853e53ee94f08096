/*
 * Builds Json.NET settings that register ten converters: ones named for vectors and quaternions,
 * for point and rect types, for 2D lists and for BiDictionary. Create returns a serializer built
 * from these settings. Each call makes new settings and a new serializer, so one caller's changes
 * do not affect another's.
 */
using Newtonsoft.Json;

namespace Melvezo
{
	public class MelvezoJsonSerializer
    {
		public static JsonSerializerSettings CreateSettings()
		{
			var settings = new JsonSerializerSettings();

			settings.Converters.Add(new Vector2JsonConverter());
			settings.Converters.Add(new Vector3JsonConverter());
			settings.Converters.Add(new Vector4JsonConverter());
			settings.Converters.Add(new QuaternionJsonConverter());

			settings.Converters.Add(new PointIJsonConverter());
			settings.Converters.Add(new PointFJsonConverter());
			settings.Converters.Add(new RectIJsonConverter());
			settings.Converters.Add(new RectFJsonConverter());
			settings.Converters.Add(new List2DJsonConverter());
			settings.Converters.Add(new BiDictionaryJsonConverter());

			return settings;
		}

		public static JsonSerializer Create()
		{
			var settings = CreateSettings();
			var serializer = JsonSerializer.Create(settings);
			return serializer;
		}
	}
}
