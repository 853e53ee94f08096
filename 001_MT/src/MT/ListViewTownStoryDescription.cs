/*
 * Serializable data for one town story list row: quest and mission ids, icon, name, star cost,
 * chained-quest count and progress, and an ad flag.
 */
using System;
using UnityEngine;
using UIWidgets;

namespace MT
{
	[Serializable]
	public class ListViewTownStoryDescription
	{
		[SerializeField] public string QuestId;
		[SerializeField] public string MissionId;
		[SerializeField] public Sprite Icon;
		[SerializeField] public string Name;
		[SerializeField] public int StarCost;
		[SerializeField] public int ChainedQuestCount;
		[SerializeField] public int ChainedQuestProgress;
		[SerializeField] public bool IsAdItem;
	}
}
