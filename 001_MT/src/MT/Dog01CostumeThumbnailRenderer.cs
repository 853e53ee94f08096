/*
 * Fills the thumbnail skeleton for the Dog01 body. For a jacket or a cosmetic it copies slot
 * attachments from skins looked up in the game data, then resets the slots to their setup pose.
 * Any other item type is logged as unsupported and makes the render fail.
 */
using Spine;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
    public class Dog01CostumeThumbnailRenderer : CostumeThumbnailRenderer
    {
        public override BodyType BodyType => BodyType.Dog01;

        protected override bool Render(CostumeItem item)
        {
            switch (item.ItemType)
            {
            case CostumeItemType.Jacket:
                {
                    // One skin named by the parts row supplies the head, spine and rear-leg slots
                    // as well as the jacket slots.
                    var targetRow = GameDB.CharacterPartsTable.IdMap[item.CostumeId];
                    var skin = SpineSkel.GetSkin(targetRow.SourceSkin);

                    SpineSkel.SetSlot("head", skin);
                    SpineSkel.SetSlot("spine", skin);
                    SpineSkel.SetSlot("leg-upper-rear", skin);

                    SpineSkel.SetSlots("jacket", skin);

                    SpineSkel.SetSlotsToSetupPose();
                }
                break;

            case CostumeItemType.Cosmetic:
                {
                    // Cosmetics take the body from the character spine row's head skin and the cap
                    // and accessory from the cosmetic info; when no info is found, the render
                    // stops with false.
                    var spineRow = SpineDB.GetRow(GameDB.CharacterTable[item.CharacterId].Spine);
                    var info = spineRow.GetCosmeticInfo(item.CostumeId);
                    if (info == null)
                    {
                        Debug.LogError("CosmeticInfo 찾을 수 없음 " + item.GetUniqueKey());
                        return false;
                    }

                    var skin = SpineSkel.GetSkin(spineRow.Info.GetSourceSkin(PartKind.Head));
                    SpineSkel.SetSlot("head", skin);
                    SpineSkel.SetSlot("spine", skin);
                    SpineSkel.SetSlot("leg-upper-rear", skin);

                    SpineSkel.SetSlot("cap", SpineSkel.GetSkin(info.GetSourceSkin(PartKind.Hair)));
                    SpineSkel.SetSlots("accessory", SpineSkel.GetSkin(info.GetSourceSkin(PartKind.Accessory)));
                    SpineSkel.SetSlotsToSetupPose();
                }
                break;

            default:
                Debug.LogError("렌더링 지원하지 않는 CostumeType " + item.ItemType);
                return false;
            }

            return true;
        }
    }
}
