using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 의상 백업
    /// </summary>
    public class CostumeSolid
    {
        /// <summary>
        /// 캐릭터 ID -> 부위 -> 착용 의상
        /// </summary>
        public Dictionary<string, Dictionary<CostumeItemType, CostumeItem>> WearCostumes = new Dictionary<string, Dictionary<CostumeItemType, CostumeItem>>();
        public HashSet<CostumeItem> CollectCostumes = new HashSet<CostumeItem>();
        /// <summary>
        /// 캐릭터 ID -> 본 의상
        /// </summary>
        public Dictionary<string, HashSet<CostumeItem>> SeenCostumes = new Dictionary<string, HashSet<CostumeItem>>();
        public DateTime Timestamp;
    }
}
