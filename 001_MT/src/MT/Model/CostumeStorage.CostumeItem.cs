/*
 * Reads one JSON object into a new CostumeItem, parsing ItemType as an enum and reading
 * CharacterId and CostumeId.
 */
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
	public partial class CostumeStorage
	{
		private void Deserialize(JsonReader r, out CostumeItem item)
		{
			item = new CostumeItem();
			r.StartObject();
			r.PropertyEnum("ItemType", out item.ItemType);
			r.Property("CharacterId", out item.CharacterId);
			r.Property("CostumeId", out item.CostumeId);
			r.EndObject();
		}
	}
}
