/*
 * Jacket and Pants come from their own fields, and every other kind from Parts. The part id is
 * then resolved to a source skin through the parts table, giving null when the id is empty or
 * unknown.
 */
using Melvezo;

namespace MT.Model
{
    public static class SpineInfoEx
    {
        /// <summary> 파츠의 원본 스킨 이름, 없으면 null </summary>
        public static string GetSourceSkin(this SpineInfo info, PartKind kind)
        {
            string partId = kind == PartKind.Jacket ? info.Jacket : kind == PartKind.Pants ? info.Pants : info.Parts.GetOrDefault(kind);
            if (partId.IsNullOrEmpty())
                return null;

            CharacterPartsRow row = GameDB.CharacterPartsTable.IdMap.GetOrDefault(partId);
            return row == null ? null : row.SourceSkin;
        }
    }
}
