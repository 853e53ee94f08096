/*
 * Serializable row data bound by ListViewTownStoryComponentV2.SetData. IsAdItem is checked before
 * IsCompleteItem there, so the ad layout wins when both are set.
 */
using System;
using UnityEngine;
using static MT.Model.StoryQuestDB;

namespace MT
{
	[Serializable]
	public class ListViewTownStoryDescriptionV2
	{
		[SerializeField] public string QuestId;
		[SerializeField] public QuestType QuestType;
		[SerializeField] public string Name;
		[SerializeField] public int StarCost;
		[SerializeField] public bool IsAdItem;
		[SerializeField] public bool IsCompleteItem;
		[SerializeField] public string ClientId;
	}
}
