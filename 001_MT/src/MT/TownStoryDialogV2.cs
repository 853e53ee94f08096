/*
 * Runs the town quest-list dialog: it fills a list from the story quest data, zooms the dialog in
 * and out on a custom canvas, and lets the player spend stars to clear a listed quest. Opening
 * goes ShowDialog, then a delayed DialogShowCall, then ShowDialogImpl, which does a plain refresh
 * or, when clearedQuestId is set, a refresh that animates the episode progress bar and appends
 * newly unlocked rows. Clearing runs ProcessClearQuest: star fly-out, button bounce, row removal,
 * closing the dialog, the server clear call, story dialogs, and a reopen when the episode is
 * finished. The chores in the managed fields gate the close, start and gift-box handlers through
 * IsInteractable and IsClosable, so taps during an animation or request are ignored.
 * ProgressStatus, clearedQuestId, clearReward and the saved canvas sorting order are the state
 * these steps share.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MT
{
	public class TownStoryDialogV2 : Module
	{
		/// <summary>
		/// Its handler opens the dialog; ShowDialog dispatches it after a delay.
		/// </summary>
		public class DialogShowCall : MessageBase { }
		/// <summary>
		/// Sent once at the very end of each CloseDialogImpl run.
		/// </summary>
		public  class DialogClosed  : MessageBase { }

        public const float ENTER_TOWN_SHOW_DIALOG_DELAY = 0.5f;

		/// <summary>
		/// Width of the progress fill at 100 percent; SetProgressStatus scales it linearly, so a
		/// value of 50 gives a width of 207.5.
		/// </summary>
		private const float PROGRESS_BAR_IMAGE_MAX_SIZE = 415f;

		/// <summary>
		/// A single instance, reused for every close.
		/// </summary>
		private DialogClosed closedMsg = new DialogClosed();
		/// <summary>
		/// Set by ProcessClearQuest to the quest being cleared. While it is non-empty,
		/// ShowDialogImpl takes the cleared path (UpdateAndOpenClearedDialog), which sets it back
		/// to null when it finishes.
		/// </summary>
		private string clearedQuestId = null;
		/// <summary>
		/// Saved by OpenDialog before it raises the canvas, and restored by CloseDialogImpl.
		/// </summary>
		private int originalCanvasSortingOrder = 0;
		/// <summary>
		/// Items shown in the gift-box bubble; UpdateGiftBox sets it to null when the episode has
		/// no clear reward.
		/// </summary>
		private List<ServerItem> clearReward = null;

		[SceneObject("UIRoot/CustomDialogCanvas")]
		private RectTransform canvasTr;
		/// <summary>
		/// Same object as canvasTr; only its sorting order is changed here.
		/// </summary>
		[SceneObject("UIRoot/CustomDialogCanvas")]
		private Canvas canvas;
		[SceneObject("UIRoot/CustomDialogCanvas/Background")]
		private CanvasGroup backgroundCg;

		/// <summary>
		/// OpenDialog puts the dialog canvas one sorting order below this canvas, so the player
		/// status bar draws above the dialog.
		/// </summary>
		[SceneObject("UIRoot/PlayerStatusCanvas")]
		private Canvas statusCanvas;

		[Prefab("Town/TownStoryDialogV2", "UIRoot/CustomDialogCanvas", "TownStoryDialogV2")]
		private RectTransform townStoryDialog;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "TodoList")]
		private ListViewTownStoryV2 todoList;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/EpisodeText/Text")]
		private Text episodeText;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/ChapterNameText")]
		private Text chapterNameText;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/Progress/FillArea/Image")]
		private RectTransform progressImageTr;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/Progress/FillArea/Text")]
		private Text progressText;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/GiftBox")]
		private RectTransform giftBox;
		[Prefab("Town/TownStoryDialogV2", ChildPath = "CloseButton")]
		private RectTransform closeButton;

		[Managed]
		private Chore dialogTweenChore = null;
		[Managed]
		private Chore clearQuestChore = null;
		[Managed]
		private Chore updateListChore = null;
		[Managed]
		private Chore progressChore = null;

		[Injection]
		private StarStatus starStatus;
		[Injection]
		private StoryQuest storyQuest;
		[Injection]
		private AdModule adModule;

		public bool IsActive
		{
			get { return townStoryDialog.GetActiveSelf(); }
		}

		/// <summary>
		/// Episode progress percent currently drawn on the bar, capped at 100.
		/// PlayProgressAnimation counts up from this value.
		/// </summary>
		public int ProgressStatus
		{
			get; private set;
		}

		public override void OnRegistered()
		{
			// Starts hidden, but the bar is still drawn so that ProgressStatus has a baseline
			// before the first quest is cleared.
			townStoryDialog.SetActive(false);
			SetProgressStatus(storyQuest.GetEpisodeProgress());
		}

		/// <summary>
		/// Only this close path plays the click sound; tapping the background or frame, or pressing
		/// back, closes silently.
		/// </summary>
		[Handler("CustomDialogCanvas/TownStoryDialogV2/CloseButton", ChoreScheme.SingleManaged)]
		IEnumerator Handler_CloseButton(InputAssistant.Clicked msg)
		{
			if (!IsClosable())
				yield break;

			SoundModule.PlaySound("ButtonClick");
			yield return CloseDialogImpl();
		}

		[Handler("CustomDialogCanvas/Background", ChoreScheme.SingleManaged)]
		IEnumerator Handler_Background(InputAssistant.PointerClicked msg)
		{
			if (!IsClosable())
				yield break;

			yield return CloseDialogImpl();
		}

		[Handler("CustomDialogCanvas/TownStoryDialogV2/Frame", ChoreScheme.SingleManaged)]
		IEnumerator Handler_Frame(InputAssistant.PointerClicked msg)
		{
			if (!IsClosable())
				yield break;

			yield return CloseDialogImpl();
		}

		[Handler(ChoreScheme.SingleManaged)]
		IEnumerator Handler(BackKeyModule.CloseCostumDialogCall call)
		{
			if (!IsClosable())
				yield break;

			yield return CloseDialogImpl();
		}

		/// <summary>
		/// The town menu stays disabled for the whole of ShowDialogImpl, including the open
		/// animation and, on the cleared path, the progress and row animations. If the dialog is
		/// already open, ShowDialogImpl does nothing and the menu is re-enabled at once.
		/// </summary>
		[Handler(ChoreScheme.SingleManaged)]
		IEnumerator Handler(DialogShowCall call)
		{
			new TownMenu.SetEnableCall
			{
				Tag = "TownStoryDialogV2",
				EnableStatus = MenuType.None
			}.Dispatch();
			yield return ShowDialogImpl();
			new TownMenu.SetEnableCall
			{
				Tag = "TownStoryDialogV2",
				EnableStatus = MenuType.All
			}.Dispatch();
		}

		/// <summary>
		/// The star cost is read from the text shown on the row that holds the pressed button. The
		/// tutorial is marked done before the cost check, so the not-enough-stars branch also ends
		/// it.
		/// </summary>
		[Handler("CustomDialogCanvas/TownStoryDialogV2/StartStoryQuest", ChoreScheme.SingleManaged)]
		IEnumerator Handler_StartStoryQuest(InputAssistant.Clicked msg)
		{
			if (!IsInteractable())
				yield break;

			new TownTutorial.Done().Dispatch();
			RemoveTutorialArrow();

			var component = msg.GameObject.GetComponentInParent<ListViewTownStoryComponentV2>();
			var cost = component.StarCost.text.ToInt();

			if (cost <= SyncResources.Star)
			{
				// Kept in a field so that IsInteractable blocks every other input for the whole
				// clearing sequence.
				clearQuestChore = Chore.Execute(ProcessClearQuest(component));
				yield return clearQuestChore;
			}
			else
			{
				var dialog = CharacterReplacePrefabDialog.Show(
					I18N.GetText("dialog_noStarTitle"),
					I18N.GetText("dialog_noStarDesc"),
					I18N.GetText("btn_startNow"), "UI/NeedStarDialog",
					"ContentImage",
					DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

				yield return dialog.WaitForClose();

				// On confirm, this dialog closes and the current stage starts instead.
				if (dialog.IsConfirmed)
				{
					yield return CloseDialogImpl();
					new PlayStageMenu.PlayCurrentStageCall().Dispatch();
				}
			}
		}

		[Handler("CustomDialogCanvas/TownStoryDialogV2/WatchButton")]
		void Handler_WatchButton(InputAssistant.Clicked msg)
		{
			// This button is not gated by IsInteractable; it shows the ad only when one is loaded.
			if (adModule.IsAvailable(AdKind.TodoList))
				adModule.Show(AdKind.TodoList);
		}

		[Handler]
		IEnumerator Handler(AdModule.WatchFinished msg)
		{
			// The ad row is removed only once no further to-do-list ad is available, so it stays
			// while more ads can be watched.
			if (msg.AdKind == AdKind.TodoList && !adModule.IsAvailable(AdKind.TodoList))
			{
				var index = todoList.DataSource.FindIndex(description => description.IsAdItem);
				yield return todoList.RemoveItemWithAnimation(index);
			}
		}

		[Handler("CustomDialogCanvas/TownStoryDialogV2/GiftBox")]
		void Handler_GiftBox(InputAssistant.PointerDown msg)
		{
			if (!IsInteractable())
				return;

			if (!giftBox.GetActiveSelf())
				return;

			// Does nothing when the current episode has no reward (see UpdateGiftBox).
			if (clearReward == null || clearReward.Count == 0)
				return;

			SoundModule.PlaySound("ButtonClick");

			// The bubble opens just above and to the right of the gift box, with the offset given
			// in world units.
			RewardBubble.Show(new RewardBubble.Option
			{
				RewardItems = clearReward,
				Style = RewardBubble.Style.Upper,
				TipDir = RewardBubble.TipDir.Left,
				Position = (Vector3)(this.giftBox.position) + new Vector3(0.015f, 0.1f),
				Scale = 1f
			});
		}

		[Handler("TodoListFacebookLink")]
		void Handler_TodoListFacebookLink(InputAssistant.Clicked msg)
		{
			if (!IsInteractable())
				return;

			SoundModule.PlaySound("ButtonClick");
			GameSettingDialog.OpenOfficialFacebookUrl();
		}

		/// <summary>
		/// Disables the menu right away, so it cannot be used during the delay. The DialogShowCall
		/// handler disables it again and re-enables it when the dialog has finished opening.
		/// ProcessClearQuest calls this with 0.5 to reopen the dialog after an episode is cleared.
		/// </summary>
		public static void ShowDialog(float delayed = 0f)
		{
			new TownMenu.SetEnableCall
			{
				Tag = "TownStoryDialogV2",
				EnableStatus = MenuType.None
			}.Dispatch();

			new DialogShowCall().DelayedDispatch(delayed);
		}

		/// <summary>
		/// A chore that is null counts as idle. Any one of the three chores still running makes the
		/// dialog non-interactive.
		/// </summary>
		private bool IsInteractable()
		{
			if (clearQuestChore != null && clearQuestChore.IsExecuting)
				return false;

			if (updateListChore != null && updateListChore.IsExecuting)
				return false;

			if (dialogTweenChore != null && dialogTweenChore.IsExecuting)
				return false;

			return true;
		}

		/// <summary>
		/// Also needs the dialog to be open and the close button to be shown. OpenDialog hides that
		/// button on the episode-end pass and during the first-quest tutorial, so in those states
		/// no input can close the dialog.
		/// </summary>
		private bool IsClosable()
		{
			if (!townStoryDialog.GetActiveSelf())
				return false;

			if (!closeButton.transform.GetActiveSelf())
				return false;

			if (!IsInteractable())
				return false;

			return true;
		}

		/// <summary>
		/// Does nothing if the dialog is already open. isEndEpisode matters only on the cleared
		/// path.
		/// </summary>
		private IEnumerator ShowDialogImpl(bool isEndEpisode = false)
		{
			if (!townStoryDialog.GetActiveSelf())
			{
				adModule.Load(AdKind.TodoList);
				new TownMenu.SetVisibleCall
				{
					Tag = this.ToString(),
					VisibleStatus = MenuType.None
				}.Dispatch();

				TownCanvasController.SetBlockStatus(true);
				// On the cleared path the list is not rebuilt, and AddItems appends the complete
				// and ad rows again at the end. Dropping them here keeps those rows last and
				// prevents duplicates. The plain path clears the list anyway.
				todoList.DataSource.RemoveAll(description => description.IsCompleteItem || description.IsAdItem);

				new CharacterViewModule.SetCharacterVisibleCall
				{
					Status = false,
					Delay = 0.1f
				}.Dispatch();

				updateListChore = Chore.Execute(string.IsNullOrEmpty(clearedQuestId) ? UpdateAndOpenDialog() : UpdateAndOpenClearedDialog(isEndEpisode));
				yield return updateListChore;

				new StoryQuestMenu.SetNewMarkStatusCall
				{
					IsActive = false
				}.Dispatch();
			}
		}

		/// <summary>
		/// Deactivation comes after the zoom-out ends, and the menu is restored one frame later.
		/// ProcessClearQuest passes false, false so that the menu and the character stay hidden
		/// during the server call. The episode-end pass passes showTownMenu false because the
		/// dialog is reopened soon after.
		/// </summary>
		private IEnumerator CloseDialogImpl(bool showTownMenu = true, bool showCharacter = true)
		{
			Smart.Cleanup(ref progressChore);
			SoundModule.PlaySound("PopupClose", 1f, 0.2f);

			if (showCharacter)
			{
				new CharacterViewModule.SetCharacterVisibleCall
				{
					Status = true
				}.Dispatch();
			}

			dialogTweenChore = Chore.Execute(DialogAnimation.ZoomOut(townStoryDialog, backgroundCg));
			yield return dialogTweenChore;

			// Reset to active so that a later IsClosable check does not find it hidden from the
			// episode-end pass.
			closeButton.SetActive(true);
			townStoryDialog.SetActive(false);
			canvasTr.SetActive(false);

			yield return WaitFor.Update();

			if (showTownMenu)
			{
				new TownMenu.SetVisibleCall
				{
					Tag = this.ToString(),
					VisibleStatus = MenuType.All
				}.Dispatch();
			}

			TownCanvasController.SetBlockStatus(false);

			canvas.sortingOrder = originalCanvasSortingOrder;
			closedMsg.Dispatch();
		}

		/// <summary>
		/// On this path the bar jumps straight to the current progress, with no animation. Rows
		/// follow the order of CurrentQuests, then the complete row if all quests are cleared, then
		/// the ad row if an ad is available, so those two rows always come last.
		/// </summary>
		private IEnumerator UpdateAndOpenDialog()
		{
			storyQuest.UpdateQuest();

			TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
			TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));
			SetProgressStatus(storyQuest.GetEpisodeProgress());

			UpdateGiftBox();

			todoList.DataSource.Clear();

			foreach (var kv in storyQuest.CurrentQuests)
			{
				var quest = kv.Value;
				var description = new ListViewTownStoryDescriptionV2
				{
					QuestId = quest.Id,
					QuestType = quest.QuestType,
					Name = quest.Desc,
					StarCost = quest.Cost,
					ClientId = quest.Client
				};

				todoList.DataSource.Add(description);
			}

			if (storyQuest.IsAllQuestCleared())
				todoList.DataSource.Add(new ListViewTownStoryDescriptionV2 { IsCompleteItem = true });

			if (adModule.IsAvailable(AdKind.TodoList))
				todoList.DataSource.Add(new ListViewTownStoryDescriptionV2 { IsAdItem = true });

			yield return OpenDialog();
		}

		/// <summary>
		/// Progress is read once. If it is not above the drawn value, the bar jumps to it. If it is
		/// above, the bar animates after the dialog opens; for example, a drawn 40 and a progress
		/// of 55 count up over 15 steps of 0.1 seconds.
		/// </summary>
		private IEnumerator UpdateAndOpenClearedDialog(bool isEndEpisode)
		{
			storyQuest.UpdateQuest();

			TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
			TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));

			var progress = storyQuest.GetEpisodeProgress();

			// 에러 방지 코드. 현재 진척도보다 적게 들어오면 서버 데이터와 틀어진 것이므로 진척도를 분장 후 진점도로 표시한다.
			if (progress <= ProgressStatus)
				SetProgressStatus(storyQuest.GetEpisodeProgress());
			
			UpdateGiftBox();

			yield return OpenDialog(isEndEpisode);

			if (ProgressStatus < progress)
			{
				// At the end of an episode the target is 100, so the bar fills completely. On the
				// normal path this chore is not awaited, so the bar counts up while the new rows
				// are being appended.
				progressChore = Chore.Execute(PlayProgressAnimation(isEndEpisode ? 100 : progress));
			}

			// The episode-end pass keeps no list changes: it waits for the bar, then closes
			// without restoring the town menu.
			if (isEndEpisode)
			{
				yield return progressChore;

				yield return WaitFor.Update(); // 해당 대기 없이 닫히면 호출 타이미에 따라 문제 발생할 수 있으므로 끝난 후 대기 한 프레임 둠

				yield return CloseDialogImpl(false);
			}
			else
			{
				yield return AddItems();
			}

			// Cleared here so that the next open, including the reopen after an episode clear,
			// takes the plain path.
			clearedQuestId = null;
		}

		private IEnumerator OpenDialog(bool hideCloseButton = false)
		{
			originalCanvasSortingOrder = canvas.sortingOrder;
			// The dialog canvas is raised to just under the status canvas.
			canvas.sortingOrder = statusCanvas.sortingOrder - 1;

			SoundModule.PlaySound("PopupOpen");

			canvasTr.SetActive(true);
			// Scale is set to zero before activation, so the zoom-in starts from nothing and the
			// full-size dialog never flashes on screen.
			townStoryDialog.localScale = Vector3.zero;
			townStoryDialog.SetActive(true);
			closeButton.SetActive(!hideCloseButton && TownTutorial.GetCurrentKind() != TownTutorial.Kind.FirstQuestSelect);
			// Removes any arrow from an earlier open, so at most one arrow is ever attached.
			RemoveTutorialArrow();

			dialogTweenChore = Chore.Execute(DialogAnimation.ZoomIn(townStoryDialog, backgroundCg, true));

			yield return WaitFor.Update();
			// Runs one frame after the zoom-in starts, alongside it.
			todoList.PlayShakeAnimation();
			yield return dialogTweenChore;

			// 최초로 퀘스트를 수행해야할 경우 '이 버튼을 클릭하세요' 튜토리얼을 표시함
			if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.FirstQuestSelect)
				AddTutorialArrow();
		}

		/// <summary>
		/// ProgressStatus and the text are capped at 100, while the width uses targetValue; for
		/// example, 30 gives a width of 124.5 and the text "30%". Every call shown here leaves
		/// silentUpdate false.
		/// </summary>
		private void SetProgressStatus(int targetValue, bool silentUpdate = false)
		{
			ProgressStatus = Math.Min(targetValue, 100);

			// 이미지 비
			var constW = PROGRESS_BAR_IMAGE_MAX_SIZE * (targetValue / 100f);
			progressImageTr.sizeDelta = progressImageTr.sizeDelta.OverrideX(constW);

			// 진행률 텍스트
			TextExForLocalize.SetText(progressText, ProgressStatus + "%");

			// HUD 버튼의 NEW 태그 업데이트
			if (silentUpdate == false)
				new StoryQuestMenu.UpdateCall().Dispatch();
		}

		private void UpdateGiftBox()
		{
			var chapter = storyQuest.CurrentChapterNumber;
			var episode = storyQuest.CurrentEpisodeNumber;

			// 100% 인 경우 새로 갱신되었을 수 있으므로 직전에 깬 스테이지 정보를 참조함
			if (storyQuest.GetEpisodeProgress() == 100)
				storyQuest.GetPrevChapterAndEpisode(out chapter, out episode);

			var reward = storyQuest.GetClearReward(chapter, episode);

			// The box is hidden when the reward has no id or no items, which also makes
			// Handler_GiftBox do nothing.
			if (string.IsNullOrEmpty(reward.Id) || reward.Item == null || reward.Item.Count == 0)
			{
				this.giftBox.SetActive(false);
				clearReward = null;
			}
			else
			{
				giftBox.SetActive(true);
				clearReward = ClearRewardDB.ConvertToServerItems(reward);
			}
		}

		/// <summary>
		/// Order matters here. clearedQuestId is set before the row is removed and the dialog
		/// closed, and the server clear call runs only after the dialog is hidden. The episode and
		/// chapter clear state is read before any dialog is reopened. When the episode is cleared,
		/// the reward is taken from the current chapter and episode before ShowDialogImpl(true)
		/// fills and closes the bar. The clear dialogs follow, and ShowDialog(0.5f) then reopens
		/// the list.
		/// </summary>
		private IEnumerator ProcessClearQuest(ListViewTownStoryComponentV2 component)
		{
			// 해당 항목에 있는 스타 갯수만큼 별도 애니메이션 실행
			var image = component.StartButton.GetChild("Image");
			// Parsed again from the row text, as in Handler_StartStoryQuest.
			var cost = component.StarCost.text.ToInt();

			// 상단 메뉴바 별 값 차감
			starStatus.SetTrackMode(false, SyncResources.Star - cost);
			yield return starStatus.FlyToTarget(image.transform.RectTransform(), cost);

			// 중앙 버튼 애니메이션 처리
			yield return PlayBounceAnimation(component.StartButton.RectTransform());

			// 아이템 퀘스트 대한 정리 부문, 해당 타이밍부터 퀘스트를 업데이트할 때에 해당 스텝을 건너뛰도록 설정함
			clearedQuestId = component.QuestId;
			// 해당 퀘스트를 정리할 때 정리할 때에 사용할 아이템 부분을 표시한 목록 애니메이션
			yield return ClearItem(component);
			// 대화 상자 닫기, ClearQuest 서버 통신 동안 대화 상자가 닫히지 않도록 여기에 삽입됨
			yield return CloseDialogImpl(false, false);

			// 스타 상태 값 처리 전, 현재 플레이어 정보를 레거시 처리
			new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();

			yield return storyQuest.ClearQuest(clearedQuestId, cost);

			// 이벤트 시나리오 시작 처리
			if (storyQuest.IsChapterFirstQuestCleared(clearedQuestId))
				yield return storyQuest.ShowChapterStartDialog();

			// When the cleared quest starts a new episode, the start dialog is shown and the bar
			// is left as it was. Otherwise the bar jumps to the new progress while the dialog is
			// hidden.
			if (storyQuest.IsEpisodeFirstQuestCleared(clearedQuestId))
				yield return storyQuest.ShowEpisodeStartDialog();
			else
				SetProgressStatus(storyQuest.GetEpisodeProgress());
			
			var isEpisodeCleared = storyQuest.IsCurrentEpisodeCleared(); // NextDialog 출력할 대 IsCurrentEpisodeCleared 함수 호출하면 현재 에피소드를 판단이 아니라 다음 에피소드가 클리어 상태로 되서 미리 값을 헬색해 두는 용도
			var isChapterCleared = storyQuest.IsCurrentChapterCleared();

			if (isEpisodeCleared)
			{
				var chapter = storyQuest.CurrentChapterNumber;
				var episode = storyQuest.CurrentEpisodeNumber;
				var reward = storyQuest.GetClearReward(chapter, episode);

				yield return ShowDialogImpl(true);
				yield return storyQuest.ShowEpisodeClearDialog(reward);

				if (isChapterCleared)
					yield return storyQuest.ShowChapterClearDialog(chapter);

				if (TransitionManager.OnTransition)
					TransitionManager.TransitionOff();
			}

			if (isChapterCleared)
			{
				// 회색 배경을 보여주는 게 나을 것 같아서 바로 스토리 평점창을 보여주지 않고 조금 유예를 둠
				yield return WaitFor.GameSeconds(0.3f);
				yield return TownPopupSequenceModule.ShowEvaluationDialog(string.Format("StoryCleared_{0}", storyQuest.CurrentChapterNumber));
			}

			yield return storyQuest.UpdateUnlockableQuest();

			new CharacterViewModule.SetCharacterVisibleCall
			{
				Status = true,
				Immediately = true
			}.Dispatch();

			// When an episode is cleared, the menu is not shown here, because the dialog is
			// reopened half a second later.
			if (!isEpisodeCleared)
			{
				new TownMenu.SetVisibleCall
				{
					Tag = this.ToString(),
					VisibleStatus = MenuType.All
				}.Dispatch();
			}

			new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();

			if (isEpisodeCleared)
				ShowDialog(0.5f);
		}

		/// <summary>
		/// Appends, in one animated batch, the newly unlockable quests, then the complete row and
		/// the ad row when they apply. The sound plays only if something is added.
		/// </summary>
		private IEnumerator AddItems()
		{
			var descriptions = new List<ListViewTownStoryDescriptionV2>();

			foreach (var quest in storyQuest.NewUnlockableQuests)
			{
				descriptions.Add(new ListViewTownStoryDescriptionV2
				{
					QuestId = quest.Id,
					QuestType = quest.QuestType,
					Name = quest.Desc,
					StarCost = quest.Cost,
					ClientId = quest.Client
				});
			}

			if (storyQuest.IsAllQuestCleared())
				descriptions.Add(new ListViewTownStoryDescriptionV2 { IsCompleteItem = true });

			if (adModule.IsAvailable(AdKind.TodoList))
				descriptions.Add(new ListViewTownStoryDescriptionV2 { IsAdItem = true });

			if (descriptions.Count > 0)
			{
				SoundModule.PlaySound("QuestTabletAppear");
				yield return todoList.AddItemWithAnimation(descriptions);
			}
		}

		private IEnumerator ClearItem(ListViewTownStoryComponentV2 component)
		{
			SoundModule.PlaySound("QuestComplete");
			// The row is checked off first and then removed at the same index.
			yield return todoList.PlayCheckAnimation(component.Index);
			yield return todoList.RemoveItemWithAnimation(component.Index);
		}

		/// <summary>
		/// Adds 1 percent every 0.1 game seconds and restarts the loop sound whenever it has
		/// stopped; for example, 97 to 100 takes three steps. If ProgressStatus is already at or
		/// above the target, the loop is skipped and only the end sound and the final set run.
		/// </summary>
		private IEnumerator PlayProgressAnimation(int targetValue)
		{
			while (ProgressStatus < targetValue)
			{
				if (!SoundModule.IsPlaying("QuestProgress"))
					SoundModule.PlaySound("QuestProgress");

				SetProgressStatus(Mathf.Min(ProgressStatus + 1, targetValue));
				yield return WaitFor.GameSeconds(0.1f);
			}

			SoundModule.PlaySound("QuestProgressEnd");
			SetProgressStatus(targetValue);
		}

		private IEnumerator PlayBounceAnimation(RectTransform tr)
		{
			// The Animator is disabled so it cannot override the scale tween, and it is re-enabled
			// afterwards.
			var animator = tr.GetComponent<Animator>();
			if (animator != null)
				animator.enabled = false;

			var originalScale = tr.localScale;

			yield return TweenAnimation.Play(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Scale,
				EasingFunc = Easing.BackOut,
				Tr = tr,
				ScaleFrom = originalScale,
				ScaleTo = originalScale * 1.2f,
				Duration = 0.175f,
			});

			// Starts from the current scale, which the first tween left at 1.2 times the original.
			yield return TweenAnimation.Play(new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Scale,
				EasingFunc = Easing.BackOut,
				Tr = tr,
				ScaleFrom = tr.localScale,
				ScaleTo = originalScale,
				Duration = 0.175f,
			});

			if (animator != null)
				animator.enabled = true;
		}

		private void RemoveTutorialArrow()
		{
			// Removes the arrow added by AddTutorialArrow, which is found by its name.
			townStoryDialog.gameObject.RemoveChild("Arrow");
		}

		/// <summary>
		/// Needs at least one row in the list. The arrow is placed on the first row's start button,
		/// shifted right by half the button width plus half of 70 percent of the arrow image width,
		/// and down by 5. It is then scaled to 0.9 and turned half a turn.
		/// </summary>
		private void AddTutorialArrow()
		{
			var arrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/StageTutorialCanvas", "Arrow");
			townStoryDialog.gameObject.AttachChild(arrow, false);

			var textSize = arrow.FindChildByName("Image").transform.RectTransform().rect.width * 0.7f;
			var target = todoList.GetItemComponent(0).StartButton.transform;

			var targetPosition = target.position;
			var targetSize = target.RectTransform().rect;

			arrow.transform.position = targetPosition;
			arrow.transform.RectTransform().anchoredPosition = arrow.transform.RectTransform().anchoredPosition + new Vector2((targetSize.width * 0.5f) + (textSize * 0.5f), -5);
			arrow.transform.localScale = Vector3.one * 0.9f;
			arrow.transform.Rotate(Vector3.forward, 180);
			arrow.SetActive(true);
		}
	}
}
