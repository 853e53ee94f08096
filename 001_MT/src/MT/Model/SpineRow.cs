using System.Collections.Generic;

namespace MT.Model
{
    public class SpineRow
    {
        public SpineInfo Info = new SpineInfo();

        /// <summary> 첫 번째가 기본 코스메틱 </summary>
        public List<CosmeticInfo> Cosmetics = new List<CosmeticInfo>();

        /// <summary> 없으면 null </summary>
        public CosmeticInfo GetCosmeticInfo(string cosmeticId)
        {
            return Cosmetics.Find(x => x.Id == cosmeticId);
        }
    }
}
