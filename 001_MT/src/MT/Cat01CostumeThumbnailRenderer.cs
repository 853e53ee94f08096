/*
 * Sets up the Cat01 Spine skeleton for a costume thumbnail by picking skins per slot from the
 * costume item's type, and returns whether the skeleton was prepared. Jackets use one skin from
 * the character parts row for the head, spine and jacket slots. Cosmetics combine the character's
 * head skin with the hair and accessory skins of the matching cosmetic info. Other item types, and
 * cosmetics without cosmetic info, log an error and return false so no thumbnail is made.
 */
using UnityEngine;
using Melvezo;
using MT;
using MT.Model;
using MT.Common;
using Spine.Unity;
using Spine;

namespace MT
{
    public class Cat01CostumeThumbnailRenderer : CostumeThumbnailRenderer
    {
        public override BodyType BodyType => MT.BodyType.Cat01;

        protected override bool Render(CostumeItem item)
        {
            switch (item.ItemType)
            {
                case CostumeItemType.Jacket:
                    {
                        // The parts row is looked up by CostumeId, and its SourceSkin names the
                        // single skin that dresses every jacket-related slot.
                        var row = GameDB.CharacterPartsTable.IdMap[item.CostumeId];
                        var skin = SpineSkel.GetSkin(row.SourceSkin);
                        SpineSkel.SetSlot("head", skin);
                        SpineSkel.SetSlot("spine", skin);
                        SpineSkel.SetSlots("jacket", skin);
                        SpineSkel.SetSlotsToSetupPose();
                    }
                    break;
                case CostumeItemType.Cosmetic:
                    {
                       // The Spine row comes from the character's table entry, and its cosmetic
                       // info is found by the item's CostumeId.
                       var table = SpineDB.GetRow(GameDB.CharacterTable[item.CharacterId].Spine);
                       var spineCharacterCosmeticInfo = table.GetCosmeticInfo(item.CostumeId);
                       if (spineCharacterCosmeticInfo == null)
                       {
                          Debug.LogError("CosmeticInfo 찾을 수 없음 " + item.GetUniqueKey());
                          return false;
                       }

                       // The head and spine slots take the character's base head skin, so only the
                       // cap and accessory slots change with the cosmetic.
                       var skin = SpineSkel.GetSkin(SpineInfoEx.GetSourceSkin(table.Info, PartKind.Head));
                       SpineSkel.SetSlot("head", skin);
                       SpineSkel.SetSlot("spine", skin);
                       SpineSkel.SetSlot("cap", SpineSkel.GetSkin(SpineCharacterCosmeticInfoEx.GetSourceSkin(spineCharacterCosmeticInfo, PartKind.Hair)));
                       SpineSkel.SetSlots("accessory", SpineSkel.GetSkin(SpineCharacterCosmeticInfoEx.GetSourceSkin(spineCharacterCosmeticInfo, PartKind.Accessory)));
                       SpineSkel.SetSlotsToSetupPose();
                    }
                    break;
                default:
                    // Returning false tells the caller that nothing was rendered for this item
                    // type.
                    Debug.LogError("렌더링 지원하지 않는 CostumeType " + item.ItemType);
                    return false;
            }

            return true;
        }
    }
}
