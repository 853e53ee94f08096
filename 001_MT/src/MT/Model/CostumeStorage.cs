/*
 * Persists the player's costume state as indented JSON through LocalJsonStorage overrides: the
 * costume worn under each string key and item type, the collected costumes, and the costumes seen
 * under each text id. All three collections are static, so every instance reads and writes the
 * same data. MakeDefault empties them, and Deserialize refills them in the same section order that
 * Serialize writes. A saved format version other than 1 makes loading fall back to defaults.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
	public partial class CostumeStorage : LocalJsonStorage
	{
		/// <summary>
		/// Keyed first by a string and then by costume type. Serialize flattens it into one array
		/// entry per pair, with Key1 holding the string and Key2 the type.
		/// </summary>
		public static Dictionary<string, CostumeItemType, CostumeItem> WearCostumes =
			new Dictionary<string, CostumeItemType, CostumeItem>();
			
		public static HashSet<CostumeItem> CollectCostumes = new HashSet<CostumeItem>();
		/// <summary>
		/// Maps a text id to the costumes seen under it; the HashSet keeps each costume once per
		/// id.
		/// </summary>
		public static Dictionary<string, HashSet<CostumeItem>> SeenCostumes = new Dictionary<string, HashSet<CostumeItem>>();
		
		public CostumeStorage()
		{
			UseIndentedFormat = true;
		}
		
		public override string SavePath => "CustomizeStorage.json";
		public override int SaveFormatVersion => 1;
		public override bool IOSBackupFlag => false;
		
		public override void MakeDefault()
		{
			base.MakeDefault();
			WearCostumes.Clear();
			CollectCostumes.Clear();
			SeenCostumes.Clear();
		}
		
		protected override void Serialize(JsonWriter w)
		{
			w.StartObject();
			w.StartArrayProperty("WearCostumes");
			{
				// Walks the raw two-level dictionary, so a string key with three costume types
				// produces three separate array entries.
				foreach (var classKey in WearCostumes.Raw.Keys)
				{
					var innerDict = WearCostumes.Raw[classKey];
					foreach (var innerKey in innerDict.Keys)
					{
						w.StartObject();
						w.Property("Key1", classKey);
						w.PropertyEnum("Key2", innerKey);
						w.PropertyName("Value");
						Serialize(w, innerDict[innerKey]);
						w.End();
					}
				}
			}
			w.End();
			w.StartArrayProperty("CollectCostumes");
            {
	            foreach (var item in CollectCostumes)
		            Serialize(w, item);
            }
            w.End();
            w.StartArrayProperty("SeenCostumes");
            {
	            foreach (var kvp in SeenCostumes)
	            {
		            w.StartObject();
		            w.Property("Key", kvp.Key);
		            w.StartArrayProperty("Value");
		            foreach (var costume in kvp.Value)
			            Serialize(w, costume);
		            w.End();
		            w.End();
	            }
            }
            w.End();
			w.End();
		}
		
		protected override void Deserialize(JsonReader r)
		{
			// A saved version other than SaveFormatVersion is not parsed at all; the stored data
			// is dropped in favour of defaults.
			if (LoadedFormatVersion != SaveFormatVersion)
			{
				MakeDefault();
				return;
			}
			
			r.StartObject();
			if (r.TryPropertyName("WearCostumes"))
			{
				r.StartArray();
				while (!r.TryEndArray())
				{
					r.StartObject();
					r.Property("Key1", out string p1);
					r.PropertyEnum("Key2", out CostumeItemType p2);
					r.PropertyName("Value");
					Deserialize(r, out CostumeItem item);
					r.EndObject();
					
					WearCostumes.Add(p1, p2, item);
				}
			}
			
			if (r.TryPropertyName("CollectCostumes"))
			{
				r.StartArray();
				while (!r.TryEndArray())
				{
					Deserialize(r, out CostumeItem item);
					CollectCostumes.Add(item);
				}
			}
			
			if (r.TryPropertyName("SeenCostumes"))
			{
				r.StartArray();

				while (!r.TryEndArray())
				{
					string textId;
					var costumeList = new HashSet<CostumeItem>();
					r.StartObject();
					r.Property("Key", out textId);
					r.PropertyName("Value");
					r.StartArray();
					while (!r.TryEndArray())
					{
						Deserialize(r, out CostumeItem item);
						costumeList.Add(item);
					}
					
					// Closes the entry object; its inner Value array was already consumed by
					// TryEndArray.
					r.EndObject();
					
					// Dictionary.Add throws if the same text id appears twice, so the file must
					// keep Serialize's rule of one entry per key.
					SeenCostumes.Add(textId, costumeList);
				}
			}
			
			r.EndObject();
		}
		
		protected override void Validate()
		{
		}
		
		private void Serialize(JsonWriter w, CostumeItem item)
		{
			w.StartObject();
			w.PropertyEnum("ItemType", item.ItemType);
			w.Property("CharacterId", item.CharacterId);
			w.Property("CostumeId", item.CostumeId);
			w.End();
		}
	}
}
