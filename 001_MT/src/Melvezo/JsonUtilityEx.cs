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
			// nulls are left out: a null read back runs setters that take no null (UserRecordData.EpisodeName)
			var settings = MelvezoJsonSerializer.CreateSettings();
			settings.NullValueHandling = NullValueHandling.Ignore;
			var json = JsonConvert.SerializeObject(source, prettyPrint ? Formatting.Indented : Formatting.None, settings);
			File.WriteAllText(fullPath, json);
		}
	}
}
