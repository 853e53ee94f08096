using UnityEngine;

namespace MT.Model
{
    /// <summary> 코스메틱(머리 + 액세서리)과 그 기본 색 </summary>
    public class CosmeticInfo
    {
        public string Id;
        /// <summary> 머리 파츠 ID </summary>
        public string Hair;
        /// <summary> 액세서리 파츠 ID </summary>
        public string Accessory;

        public Color HairColor;
        public Color HairColor2;
        public Color EyebrowColor;
        public Color EyelashesColor;
        public Color LipsColor;
    }
}
