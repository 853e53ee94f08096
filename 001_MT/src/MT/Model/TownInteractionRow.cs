using System.Collections.Generic;

#pragma warning disable 0649

namespace MT.Model
{
    public class TownInteractionRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>지역 - </summary>
		public string RegionId;
        /// <summary>맵 - 비어 있으면 지역의 첫 맵</summary>
		public string Map;
        /// <summary>소품 - </summary>
		public string PropName;
        /// <summary>종류 - </summary>
		public InteractionType InteractionType;
        /// <summary>파일 - 이 중 하나를 무작위로 재생</summary>
		public List<string> File;
        /// <summary>재생_조건 - 진행 중이거나 열 수 있는 퀘스트</summary>
		public List<string> PlayCondition;
        /// <summary>자동_재생 - 소품 인터랙션을 가끔 저절로 재생</summary>
		public bool AutoPlay;
    }
} // namespace MT.Model
