/*
 * Describes a reward of clothing parts for one character and converts it to costume items.
 * GetRewardItems looks each part id up in GameDB.CharacterPartsTable and keeps only jacket and
 * pants parts, logging and skipping ids that are missing or of another kind. Serialize writes
 * CharacterId and then the RewardClothes array, and Deserialize reads them back in that same
 * order.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
	public class ClothRewardInfo : RewardInfo
	{
		public string CharacterId;
		
		public List<string> RewardClothes = new List<string>();

		/// <summary>
		/// Copies RewardClothes into a new list so that edits to the clone's list do not affect
		/// this one.
		/// </summary>
		public override RewardInfo Clone()
		{
			return new ClothRewardInfo
			{
				Type = Type,
				CharacterId = CharacterId,
				RewardClothes = new List<string>(RewardClothes),
			};
		}
		
		public List<CostumeItem> GetRewardItems()
		{
			var results = new List<CostumeItem>();
			
			foreach (var rewardClothesId in RewardClothes)
			{
				var row = GameDB.CharacterPartsTable.IdMap.GetOrDefault(rewardClothesId);
				if (row == null)
				{
					Debug.LogWarning("Parts not found... " + rewardClothesId);
					continue;
				}
				
				// Unknown remains for any PartKind other than Jacket or Pants, which leads to the
				// skip below.
				var type = CostumeItemType.Unknown;
				if (row.PartKind == PartKind.Jacket)
				{
					type = CostumeItemType.Jacket;
				}
				else if (row.PartKind == PartKind.Pants)
				{
					type = CostumeItemType.Pants;
				}
				
				if (type == CostumeItemType.Unknown)
				{
					Debug.LogWarning("Invalid costume parts... " + rewardClothesId);
					continue;
				}

				results.Add(new CostumeItem(type, CharacterId, rewardClothesId));
			}

			return results;
		}

		protected override void Serialize(JsonWriter w)
		{
			w.Property(nameof(CharacterId), CharacterId);
			w.PropertyName(nameof(RewardClothes));
			w.StartArray();
			foreach (var item in RewardClothes)
			{
				w.Value(item);
			}
			w.End();
		}

		protected override void Deserialize(JsonReader r)
		{
			r.Property(nameof(CharacterId), out CharacterId);
			r.PropertyName(nameof(RewardClothes));
			r.StartArray();
			// Entries are appended to the current list, and a non-string value becomes null
			// through the as cast; Read moves past each value before TryEndArray checks again.
			while (!r.TryEndArray())
			{
				RewardClothes.Add(r.Value as string);
				r.Read();
			}
		}
	}
}
