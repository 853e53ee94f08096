using System.Collections.Generic;
using UnityEngine;

namespace MT.Model
{
    /// <summary> 스파인 캐릭터의 체형, 기본 파츠, 기본 색 </summary>
    public class SpineInfo
    {
        public BodyType BodyType;

        /// <summary> 기본 재킷 파츠 ID </summary>
        public string Jacket;
        /// <summary> 기본 바지 파츠 ID </summary>
        public string Pants;
        /// <summary> 그 밖의 파츠 종류별 파츠 ID (Head, Body, Eye ...) </summary>
        public Dictionary<PartKind, string> Parts = new Dictionary<PartKind, string>();

        public Color BaseColor;
        public Color GradientColor;
        public Color PupilColor;
        public Color PupilColor2;
    }
}
