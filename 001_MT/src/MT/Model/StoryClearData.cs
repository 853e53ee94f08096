using System;
using System.Collections.Generic;
using MT.Common;

namespace MT.Model
{
	/// <summary>
	/// 챕터를 클리어한 시각과 그때 캐릭터들이 입고 있던 의상
	/// </summary>
	public class StoryClearData
	{
		public string StoryId;
		public DateTime ClearTime;
		public Dictionary<string, List<CostumeItem>> CharacterCostumes = new Dictionary<string, List<CostumeItem>>();
	}
}
