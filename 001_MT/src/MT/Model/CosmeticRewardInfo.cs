/*
 * Cosmetic reward for one character. Serialize writes CharacterId and then the RewardCosmetics
 * array, and Deserialize reads them back in that same order.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
	public class CosmeticRewardInfo : RewardInfo
	{
		public string CharacterId;

		public List<string> RewardCosmetics = new List<string>();

		/// <summary>
		/// The list is copied, so editing the clone's cosmetics leaves the original untouched.
		/// </summary>
		public override RewardInfo Clone()
		{
			return new CosmeticRewardInfo
			{
				Type = Type,
				CharacterId = CharacterId,
				RewardCosmetics = new List<string>(RewardCosmetics),
			};
		}

		public List<CostumeItem> GetRewardItems()
		{
			var results = new List<CostumeItem>();

			foreach (var cosmeticId in RewardCosmetics)
			{
				// Empty or null ids are skipped, e.g. ["a", "", "b"] gives two items.
				if (cosmeticId.IsNullOrEmpty())
					continue;

				results.Add(new CostumeItem(CostumeItemType.Cosmetic, CharacterId, cosmeticId));
			}

			return results;
		}

		protected override void Serialize(JsonWriter w)
		{
			w.Property(nameof(CharacterId), CharacterId);
			w.PropertyName(nameof(RewardCosmetics));
			w.StartArray();
			foreach (var item in RewardCosmetics)
			{
				w.Value(item);
			}
			w.End();
		}

		/// <summary>
		/// Appends to the existing list, which starts empty on an instance made by Create. A
		/// non-string element is added as null.
		/// </summary>
		protected override void Deserialize(JsonReader r)
		{
			r.Property(nameof(CharacterId), out CharacterId);
			r.PropertyName(nameof(RewardCosmetics));
			r.StartArray();
			while (!r.TryEndArray())
			{
				RewardCosmetics.Add(r.Value as string);
				r.Read();
			}
		}
	}
}
