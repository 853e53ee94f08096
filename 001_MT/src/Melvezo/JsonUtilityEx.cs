using Newtonsoft.Json;
using System.IO;

namespace Melvezo
{
	/// JSON of whole objects (dictionaries too, unlike Unity's JsonUtility), with Melvezo's converters.
	public static class JsonUtilityEx
	{
		/// Fills target (object, list or dictionary) from json.
		public static void FromJson(object target, string json)
		{
			JsonConvert.PopulateObject(json, target, MelvezoJsonSerializer.CreateSettings());
		}

		public static void SaveToJson(object source, string fullPath, bool prettyPrint)
		{
			var json = JsonConvert.SerializeObject(source, prettyPrint ? Formatting.Indented : Formatting.None, MelvezoJsonSerializer.CreateSettings());
			File.WriteAllText(fullPath, json);
		}
	}
}
