/*
 * Resolves a cosmetic's hair or accessory part id to its source skin through the character parts
 * table. Other part kinds, empty ids and ids missing from the table all give null.
 */
using Melvezo;

namespace MT.Model
{
    public static class SpineCharacterCosmeticInfoEx
    {
        /// <summary> 코스메틱의 머리/액세서리 파츠의 원본 스킨 이름, 없으면 null </summary>
        public static string GetSourceSkin(this CosmeticInfo info, PartKind kind)
        {
            string partId = kind == PartKind.Hair ? info.Hair : kind == PartKind.Accessory ? info.Accessory : null;
            if (partId.IsNullOrEmpty())
                return null;

            CharacterPartsRow row = GameDB.CharacterPartsTable.IdMap.GetOrDefault(partId);
            return row == null ? null : row.SourceSkin;
        }
    }
}
