/*
 * Renders a costume thumbnail by dressing a Spine skeleton as a bare mannequin and then putting
 * only the item's own skin on its slots. The male and female subclasses choose the body, and
 * OnSetup turns that choice into the mannequin skins. Render picks a branch by item type, swaps
 * the matching slots and resets them to the setup pose. It then applies the color overrides
 * gathered from the parts table. OnSetup must run before Render, since the mannequin skin fields
 * are filled only there.
 */
using Melvezo;
using MT.Model;
using Spine;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class MaleCostumeThumbnailRenderer : HumanCostumeThumbnailRenderer
	{
		public override BodyType BodyType => BodyType.Male;
	}

	public class FemaleCostumeThumbnailRenderer : HumanCostumeThumbnailRenderer
	{
		public override BodyType BodyType => BodyType.Female;
	}

	public abstract class HumanCostumeThumbnailRenderer : CostumeThumbnailRenderer
	{
		/// <summary>
		/// Each pattern is filled with the body code, so the female upper body skin is
		/// "BodySet-F001" and the male head skin is "BodySet-M003".
		/// </summary>
		private const string MANNEQUIN_UPPER = "BodySet-{0}001";
		private const string MANNEQUIN_LOWER = "BodySet-{0}002";
		private const string MANNEQUIN_HEAD = "BodySet-{0}003";

		private const string FEMALE_BODY_CODE = "F";
		private const string MALE_BODY_CODE = "M";

		private Skin upperSkin;
		private Skin lowerSkin;
		/// <summary>
		/// Loaded only for the female body; it stays null for the male renderer.
		/// </summary>
		private Skin highHeelsSkin;
		private Skin headSkin;

		/// <summary>
		/// Override entries parsed from the parts table row; cleared at the start of each Render so
		/// entries from an earlier item do not carry over.
		/// </summary>
		private List<CharacterOverride> overrides = new List<CharacterOverride>();

		protected override bool OnSetup()
		{
			base.OnSetup();

			string bodyCode = this.BodyType == BodyType.Female ? FEMALE_BODY_CODE : MALE_BODY_CODE;
			upperSkin = SpineSkel.GetSkin(string.Format(MANNEQUIN_UPPER, bodyCode));
			lowerSkin = SpineSkel.GetSkin(string.Format(MANNEQUIN_LOWER, bodyCode));
			if (this.BodyType == BodyType.Female)
				highHeelsSkin = SpineSkel.GetSkin(CharacterParts.ToHighHeelsBodySet(string.Format(MANNEQUIN_LOWER, bodyCode)));
			headSkin = SpineSkel.GetSkin(string.Format(MANNEQUIN_HEAD, bodyCode));

			return true;
		}

		protected override bool Render(Common.CostumeItem item)
		{
			overrides.Clear();

			var itemType = item.ItemType;
			if (Common.CostumeItemType.Jacket == itemType)
			{
				// Jackets cover the torso and arms, so those slots are first reset to the upper
				// mannequin before the jacket skin fills the "jacket" slots.
				SpineSkel.SetSlot("spine", upperSkin);
				SpineSkel.SetSlot("chest", upperSkin);
				SpineSkel.SetSlot("neck", upperSkin);
				SpineSkel.SetSlot("arm-upper-front", upperSkin);
				SpineSkel.SetSlot("arm-lower-front", upperSkin);
				SpineSkel.SetSlot("arm-upper-rear", upperSkin);
				SpineSkel.SetSlot("arm-lower-rear", upperSkin);

				var row = Model.GameDB.CharacterPartsTable.IdMap[item.CostumeId];

				// Only the jacket and pants branches collect overrides; cosmetic items leave the
				// list empty.
				CharacterOverrideEx.ParseAndAdd(overrides, row.Overrides);

				SpineSkel.SetSlots("jacket", SpineSkel.GetSkin(row.SourceSkin));
				SpineSkel.SetSlotsToSetupPose();
			}
			else if (Common.CostumeItemType.Pants == itemType)
			{
				var row = Model.GameDB.CharacterPartsTable.IdMap[item.CostumeId];

				CharacterOverrideEx.ParseAndAdd(overrides, row.Overrides);

				// Parts flagged HighHeels are shown on the high-heels lower body instead of the
				// plain one.
				var targetBodySetSkin = row.Specialty.HasFlag(PartsSpecialty.HighHeels) ? highHeelsSkin : lowerSkin;

				SpineSkel.SetSlot("spine", targetBodySetSkin);
				SpineSkel.SetSlot("leg-upper-front", targetBodySetSkin);
				SpineSkel.SetSlot("leg-lower-front", targetBodySetSkin);
				SpineSkel.SetSlot("foot-front", targetBodySetSkin);
				SpineSkel.SetSlot("leg-upper-rear", targetBodySetSkin);
				SpineSkel.SetSlot("leg-lower-rear", targetBodySetSkin);
				SpineSkel.SetSlot("foot-rear", targetBodySetSkin);

				SpineSkel.SetSlots("pants", SpineSkel.GetSkin(row.SourceSkin));
				SpineSkel.SetSlotsToSetupPose();
			}
			else if (Common.CostumeItemType.Cosmetic == itemType)
			{
				// Cosmetics render on the head mannequin; hair and cap slots take the hair skin,
				// and the "accessory" slots take the accessory skin from the character's cosmetic
				// info.
				SpineSkel.SetSlot("head", headSkin);
				SpineSkel.SetSlot("neck", headSkin);
				SpineSkel.SetSlot("chest", headSkin);
				SpineSkel.SetSlot("nose", headSkin);

				var row = Model.SpineDB.GetRow(item.CharacterId);
				var info = row.GetCosmeticInfo(item.CostumeId);
				// A missing cosmetic entry aborts with false after the head slots were already
				// set, before any hair is applied.
				if (null == info)
				{
					Debug.LogError("CosmeticInfo 찾을 수 없음 " + item.GetUniqueKey());
					return false;
				}

				var hairSkin = SpineSkel.GetSkin(info.GetSourceSkin(PartKind.Hair));
				SpineSkel.SetSlot("hair-back", hairSkin);
				SpineSkel.SetSlot("hair-rear", hairSkin);
				SpineSkel.SetSlot("hair-mid", hairSkin);
				SpineSkel.SetSlot("hair-mid2", hairSkin);
				SpineSkel.SetSlot("hair-mid3", hairSkin);
				SpineSkel.SetSlot("hair-front", hairSkin);
				SpineSkel.SetSlot("hairbang-front", hairSkin);
				SpineSkel.SetSlot("hairbang-rear", hairSkin);
				SpineSkel.SetSlot("hair-back (color2)", hairSkin);
				SpineSkel.SetSlot("hair-rear (color2)", hairSkin);
				SpineSkel.SetSlot("hair-mid (color2)", hairSkin);
				SpineSkel.SetSlot("hair-mid2 (color2)", hairSkin);
				SpineSkel.SetSlot("hair-mid3 (color2)", hairSkin);
				SpineSkel.SetSlot("hair-front (color2)", hairSkin);
				SpineSkel.SetSlot("hairbang-front (color2)", hairSkin);
				SpineSkel.SetSlot("hairbang-rear (color2)", hairSkin);
				SpineSkel.SetSlot("cap", hairSkin);
				SpineSkel.SetSlot("cap-back", hairSkin);

				SpineSkel.SetSlots("accessory", SpineSkel.GetSkin(info.GetSourceSkin(PartKind.Accessory)));
				SpineSkel.SetSlotsToSetupPose();

				// Colors are set after SetSlotsToSetupPose. The main hair slots get HairColor and
				// the "(color2)" slots get HairColor2; eyebrows, eyelashes and lips each get their
				// own color.
				var hairColor = info.HairColor;
				SpineSkel.SetColor("hair-front", hairColor);
				SpineSkel.SetColor("hair-mid", hairColor);
				SpineSkel.SetColor("hair-mid2", hairColor);
				SpineSkel.SetColor("hair-mid3", hairColor);
				SpineSkel.SetColor("hair-rear", hairColor);
				SpineSkel.SetColor("hair-back", hairColor);
				SpineSkel.SetColor("hairbang-front", hairColor);
				SpineSkel.SetColor("hairbang-rear", hairColor);

				var hairColor2 = info.HairColor2;
				SpineSkel.SetColor("hair-front (color2)", hairColor2);
				SpineSkel.SetColor("hair-mid (color2)", hairColor2);
				SpineSkel.SetColor("hair-mid2 (color2)", hairColor2);
				SpineSkel.SetColor("hair-mid3 (color2)", hairColor2);
				SpineSkel.SetColor("hair-rear (color2)", hairColor2);
				SpineSkel.SetColor("hair-back (color2)", hairColor2);
				SpineSkel.SetColor("hairbang-front (color2)", hairColor2);
				SpineSkel.SetColor("hairbang-rear (color2)", hairColor2);

				SpineSkel.SetColor("eyebrow-front", info.EyebrowColor);
				SpineSkel.SetColor("eyebrow-rear", info.EyebrowColor);

				SpineSkel.SetColor("eyelashes", info.EyelashesColor);

				SpineSkel.SetColor("lips", info.LipsColor);
			}
			else
			{
				// Any other item type is not renderable and returns false without applying
				// overrides.
				Debug.LogError("렌더링 지원하지 않는 CostumeType " + itemType);
				return false;
			}

			// Only color overrides are applied, and only after a branch has succeeded.
			CharacterOverrideEx.ApplyTo(overrides, SpineSkel, OverrideType.Colors);
			return true;
		}
	}
}
