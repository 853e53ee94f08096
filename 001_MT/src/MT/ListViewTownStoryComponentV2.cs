/*
 * Renders one row of the town story list from a ListViewTownStoryDescriptionV2, showing exactly
 * one of three layouts (quest, ad or complete) and resizing the row to match that layout's
 * sizeDelta. SetData is the entry point: a null item gives an empty quest row, an ad or complete
 * item only swaps layouts, and a quest item also fills its text, picks its type icon and badge,
 * and sets the client thumbnail. For Cosmetic and Costume quests, SetQuestComponent starts the
 * AddRewardImage coroutine, which fills the two reward backgrounds. The coroutine handle lives in
 * thumbnailChore and goes through Smart.Cleanup before every later quest bind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using Melvezo;
using MT.Common;
using MT.Model;
using static MT.Model.StoryQuestDB;

namespace MT
{
	public class ListViewTownStoryComponentV2 : ListViewItem, IViewData<ListViewTownStoryDescriptionV2>
	{
		private const string CLIENT_IMAGE_PATH = "UI/Icons/";
		private const string CLIENT_IMAGE_PREFIX = "todo_thumb_";

		[SerializeField] public RectTransform QuestLayout;
		[SerializeField] public RectTransform AdLayout;
		[SerializeField] public RectTransform CompleteLayout;
		[SerializeField] public string QuestId;
		[SerializeField] public Text Text;
		[SerializeField] public Text StarCost;
		[SerializeField] public Button StartButton;
		[SerializeField] public Image CheckImage;
		[SerializeField] public RectTransform Icon;
		[SerializeField] public RectTransform Badge;
		[SerializeField] public RectTransform RewardBg1;
		[SerializeField] public RectTransform RewardBg2;
		[SerializeField] public Image ClientImage;

		/// <summary>
		/// Handle of the latest AddRewardImage coroutine. SetQuestComponent passes it to
		/// Smart.Cleanup before it starts a new one or removes the reward images.
		/// </summary>
		[Managed] private Chore thumbnailChore;


		public void SetData(ListViewTownStoryDescriptionV2 item)
		{
			if (item == null)
			{
				// 가장 아래에 넣을 목적으로 더미 데이터가 들어옴
				QuestId = string.Empty;
				Text.SetText(string.Empty);
				StarCost.SetText(string.Empty);
				
				QuestLayout.SetActive(true);
				AdLayout.SetActive(false);
				CompleteLayout.SetActive(false);

				// Copying the quest layout's size gives this placeholder row the same footprint as
				// a real quest row.
				RectTransform.sizeDelta = QuestLayout.sizeDelta;
			}
			else if (item.IsAdItem)
			{
				SetAdComponent(item);
			}
			else if (item.IsCompleteItem)
			{
				SetCompleteComponent(item);
			}
			else
			{
				SetQuestComponent(item);
			}
		}
		
		public void PlayShakeAnimation()
		{
			Animator animator;
			string clipName;
			// Layouts are checked in the order quest, ad, complete, and the quest layout is used
			// when none is active. Each animator must have a state named exactly like its layout,
			// because the clip name is passed straight to Animator.Play.
			if (QuestLayout.GetActiveSelf())
			{
				animator = QuestLayout.GetComponent<Animator>();
				clipName = "QuestLayout";
			}
			else if (AdLayout.GetActiveSelf())
			{
				animator = AdLayout.GetComponent<Animator>();
				clipName = "AdLayout";
			}
			else if (CompleteLayout.GetActiveSelf())
			{
				animator = CompleteLayout.GetComponent<Animator>();
				clipName = "CompleteLayout";
			}
			else
			{
				animator = QuestLayout.GetComponent<Animator>();
				clipName = "QuestLayout";
			}
			
			animator.Play(clipName);
		}
		
		private void SetAdComponent(ListViewTownStoryDescriptionV2 item)
		{
			// 광고 컴포넌트
			QuestLayout.SetActive(false);
			AdLayout.SetActive(true);
			CompleteLayout.SetActive(false);
			
			RectTransform.sizeDelta = AdLayout.sizeDelta;
		}

		private void SetCompleteComponent(ListViewTownStoryDescriptionV2 item)
		{
			// 완료된 의뢰 컴포넌트
			QuestLayout.SetActive(false);
			AdLayout.SetActive(false);
			CompleteLayout.SetActive(true);

			RectTransform.sizeDelta = CompleteLayout.sizeDelta;
		}

		private void SetQuestComponent(ListViewTownStoryDescriptionV2 item)
		{
			// 가게 이야기 의뢰 컴포넌트
			QuestId = item.QuestId;
			Text.SetText(item.Name);
			StarCost.SetText(item.StarCost.ToString());
			
			// 완료 체크는 없음
			CheckImage.transform.SetActive(false);
			
			QuestLayout.SetActive(true);
			AdLayout.SetActive(false);
			CompleteLayout.SetActive(false);

			// 보상 타입별 UI 세팅
			foreach (Transform child in Icon.transform)
			{
				// Children are matched by GameObject name against the enum name: a child named
				// "Costume" is shown only for QuestType.Costume, and all other children are
				// hidden. A type with no matching child shows no icon or badge.
				child.SetActive(child.name == item.QuestType.ToString());
			}
			foreach (Transform child in Badge.transform)
			{
				child.SetActive(child.name == item.QuestType.ToString());
			}
			
			// Other quest types clear the reward backgrounds, so thumbnails from a previous bind
			// of this row do not linger.
			if (item.QuestType == QuestType.Cosmetic || item.QuestType == QuestType.Costume)
			{
				Smart.Cleanup(ref thumbnailChore);
				thumbnailChore = Chore.Execute(AddRewardImage(QuestId));
			}
			else
			{
				Smart.Cleanup(ref thumbnailChore);
				RemoveRewardImage();
			}
			
			// 의뢰인 썸네일 출력
			SetClientImage(item.ClientId);

			// Set last so the row takes the quest layout's size, whatever an earlier bind left
			// behind.
			RectTransform.sizeDelta = QuestLayout.sizeDelta;
		}

		/// <summary>
		/// Follows the quest, then its first clear cutscene, then that cutscene's file, and
		/// collects the items of the first reward action. It stops without showing anything when
		/// any lookup or load fails.
		/// </summary>
		private IEnumerator AddRewardImage(string questId)
		{
			// Clearing before the lookups means a quest with no usable reward still ends with
			// empty backgrounds.
			RemoveRewardImage();
			if (!StoryQuestDB.DictionaryData.ContainsKey(questId))
			{
				yield break;
			}
			
			QuestData questData = StoryQuestDB.DictionaryData[questId];
			if (questData.ClearCutscene.Count == 0)
			{
				yield break;
			}

			string firstCutsceneId = questData.ClearCutscene[0];
			if (!GameDB.TownCutsceneTable.Contains(firstCutsceneId))
			{
				yield break;
			}

			TownCutsceneData cutsceneData = new TownCutsceneData();
			if (!cutsceneData.LoadFromName(GameDB.TownCutsceneTable[firstCutsceneId].File))
			{
				yield break;
			}

			List<CostumeItem> rewardItems = new List<CostumeItem>();
			List<TownCutsceneAction> actionList = cutsceneData.GetActionList();
			foreach (TownCutsceneAction action in actionList)
			{
				if (!(action is TownCutsceneRewardAction))
				{
					continue;
				}
				
				TownCutsceneRewardAction rewardAction = action as TownCutsceneRewardAction;
				if (rewardAction.RewardInfo.Type == RewardType.Cloth)
				{
					ClothRewardInfo clothReward = (ClothRewardInfo)rewardAction.RewardInfo;
					rewardItems.AddRange(clothReward.GetRewardItems());
				}
				else if (rewardAction.RewardInfo.Type == RewardType.Cosmetic)
				{
					CosmeticRewardInfo cosmeticReward = (CosmeticRewardInfo)rewardAction.RewardInfo;
					rewardItems.AddRange(cosmeticReward.GetRewardItems());
				}
				// The loop stops at the first reward action of any type. If that action is neither
				// Cloth nor Cosmetic, the list stays empty and no images are shown.
				break;
			}

			// At least two items are needed, and only the first two are shown. For example, three
			// cloth items fill RewardBg1 and RewardBg2, and the third is ignored.
			if (rewardItems.Count < 2)
			{
				yield break;
			}

			for (int i = 0; i < 2; i++)
			{
				// 썸네일 스프라이트 생성
				var req = new CostumeThumbnailModule.ThumbnailRequest {Item = rewardItems[i]};
				// The coroutine waits for the reply before reading req.Sprite. Item 0 goes to
				// RewardBg1 and item 1 to RewardBg2.
				yield return WaitFor.Reply(req);
				
				// 이미지 오브젝트 생성
				GameObject parent = i == 0 ? RewardBg1.gameObject : RewardBg2.gameObject;
				GameObject go = parent.AddChild("rewardImage");
				RectTransform tr = go.GetOrAddComponent<RectTransform>();
				tr.anchorMin = Vector2.zero;
				tr.anchorMax = Vector2.one;
				// With stretched anchors, these offsets make the image 24 units wider and taller
				// than its background, 12 on each side. The next line then moves it 5 units left.
				tr.offsetMin = new Vector2(-12, -12);
				tr.offsetMax = new Vector2(12, 12);
				tr.anchoredPosition = tr.anchoredPosition.OverrideX(-5);
				
				// 이미지 생성
				Image image = go.AddComponent<Image>();
				image.sprite = req.Sprite;
				image.preserveAspect = true;
			}
		}

		private void RemoveRewardImage()
		{
			RewardBg1.ClearChildren();
			RewardBg2.ClearChildren();
		}

		private void SetClientImage(string clientId)
		{
			// The client image is hidden for an empty id or an id missing from the character
			// table.
			if (clientId.IsNullOrEmpty() || !GameDB.CharacterTable.IdMap.ContainsKey(clientId))
			{
				ClientImage.transform.SetActive(false);
				return;
			}
			ClientImage.transform.SetActive(true);
			
			CharacterRow characterRow = GameDB.CharacterTable[clientId];
			if (characterRow.Specialty.HasFlag(CharacterSpecialty.Customizable))
			{
				// 커스터마이징 캐릭터 
				if (WardrobeCanvasController.CharacterThumbnails.ContainsKey(clientId))
				{
					ClientImage.sprite = WardrobeCanvasController.CharacterThumbnails[clientId];
					
					RectTransform rectTransform = ClientImage.transform.RectTransform();
					rectTransform.offsetMin = new Vector2(-7, -7);
					rectTransform.offsetMax = new Vector2(7, 7);
					rectTransform.anchoredPosition = rectTransform.anchoredPosition.OverrideY(-2);
				}
				else
				{
					Debug.LogWarning($"의뢰인 캐릭터 썸네일 RT 이미지를 찾을 수 없습니다. clientId={clientId}");
					ClientImage.transform.SetActive(false);
				}
			}
			else
			{
				string path = CLIENT_IMAGE_PATH + CLIENT_IMAGE_PREFIX + clientId;
				Sprite sp = Resources.Load<Sprite>(path);
				if (sp != null)
				{
					ClientImage.sprite = sp;
					
					RectTransform rectTransform = ClientImage.transform.RectTransform();
					rectTransform.offsetMin = Vector2.zero;
					rectTransform.offsetMax = Vector2.zero;
					rectTransform.anchoredPosition = Vector2.zero;
				}
				else
				{
					Debug.LogWarning($"의뢰인 캐릭터 썸네일 이미지를 찾을 수 없습니다. clientId={clientId}");
					ClientImage.transform.SetActive(false);
				}
			}
		}
	}
}
