/*
 * Handles the player entering, playing in and leaving the event region "JustinStudio". The region
 * unlock is retried on registration and on every EventDataUpdated. When a town finishes loading,
 * the handler records the event id for this region and either shows the end notice of a previous
 * event that is no longer current, or runs the managed enter chore. That chore hides the menus,
 * plays a welcome cutscene, refreshes the event menus and runs ProcessStageResult, which plays
 * cutscenes for the last stage outcome and moves progress through the data manager. PlayStage only
 * opens stage selection; the outcome is left as flags in the data manager's record and handled the
 * next time the enter chore runs.
 */
using System;
using System.Collections;

using UnityEngine;
using Melvezo;

using MT.Common;
using MT.Model;

namespace MT
{
	public class NonstopEventModule : Melvezo.Module
	{
		[SceneObject("UIRoot/DialogCanvas")]
		private Canvas dialogCanvas;
		/// <summary>
		/// Event id seen on the last load of the event region and empty after loading any other
		/// region; used to detect that the season changed since the last visit.
		/// </summary>
		public string CurrentEventId;

		public class MoveToEventRegionCall : MessageBase { }

		public class MoveToEventRegionCompleted : MessageBase
		{
			public bool Result;
		}

		public const string EVENT_REGION_ID = "JustinStudio";

		public const string STAGE_CLEAR_CUTSCENE_NAME = "tc_studioStageClear";
		public const string STAGE_FAIL_CUTSCENE_NAME = "tc_studioStageFail";

		public const string PHASE_CLEAR_CUTSCENE_NAME = "tc_studioPhaseClear";
		public const string NEXT_PHASE_CUTSCENE_NAME = "tc_studioNextPhase";

		private const string FIRST_WELCOME_CUTSCENE_NAME = "tc_studioWelcome";
		private const string SEASON_FIRST_WELCOME_CUTSCENE_NAME = "tc_studioWelcomeSeason";

		/// <summary>
		/// The player's stage number must be at least this for the event to be available.
		/// </summary>
		private const int EVENT_MIN_STAGE_LEVEL = 28;

		[Injection]
		private NonstopEventDataManager dataManager;

		[Injection]
		private WorldMapModule worldMapModule;

		[Injection]
		private TownCutscene townCutscene;

		[Injection]
		private StoryQuest storyQuest;

		[Injection]
		private TimeModule timeModule;

		[Injection]
		private TownPopupSequenceModule townPopupSequenceModule;

		[Injection]
		private TownModule townModule;

		[Injection]
		private ServerModule serverModule;

		[Injection]
		private SyncReportModule syncReportModule;

		/// <summary>
		/// Created in OnRegistered; its execution state is exposed through IsEnterProcessRunning.
		/// </summary>
		[Managed]
		private Chore enterProcessChore;

		public class EnterProcessCompleted : MessageBase
		{

		}

		public override void OnRegistered()
		{
			// Unlocks the region right away if the event is already available.
			TryUnlockEventRegion();

			enterProcessChore = Chore.Create(ProcessEnterEventRegion);
		}

		[Handler(ChoreScheme.Single)]
		private IEnumerator Handler(TownModule.LoadCompleted msg)
		{
			string oldEventId = CurrentEventId;
			// Computed before CurrentEventId is overwritten: a notice is needed when the last
			// visited event is no longer the active one and its end notice has not been shown.
			bool needEndNotice = oldEventId.IsNullOrEmpty() == false && dataManager.CheckCurrentEventId(oldEventId) == false && dataManager.IsEndNoticeShown(oldEventId) == false;

			// Only a load of the event region keeps an id; other regions clear it.
			CurrentEventId = msg.RegionId == EVENT_REGION_ID ? dataManager.EventInfo.Id : string.Empty;
			if (CurrentEventId.IsNullOrEmpty() && needEndNotice == false)
				yield break;

			// Waits for the world map to close before showing any dialog or cutscene.
			if (worldMapModule.IsWorldMapOpened())
				yield return WaitFor.Message<WorldMapModule.WorldMapClosed>();

			if (needEndNotice)
			{
				// After an end notice the enter process is skipped for this load.
				yield return NoticeEventEnd(oldEventId, true);
				yield break;
			}

			enterProcessChore.Execute();
			yield return enterProcessChore;
		}

		[Handler(ChoreScheme.Single)]
		private IEnumerator Handler(WorldMapModule.UnselectableRegionClicked msg)
		{
			// Clicks on other unselectable regions are ignored.
			if (msg.RegionId != EVENT_REGION_ID)
				yield break;

			yield return NoticeEventEnd(CurrentEventId, true);
		}

		[Handler]
		private void Handler(NonstopEventDataManager.EventDataUpdated msg)
		{
			TryUnlockEventRegion();
		}

		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(MoveToEventRegionCall call)
		{
			yield return MoveToEventRegion();
		}

		/// <summary>
		/// Requires an active event, stage progress and an unlocked world map, unfinished progress,
		/// and no season change since the last region visit.
		/// </summary>
		public bool IsEventAvailable()
		{
			if (dataManager.EventStatus == false)
				return false;

			if (SyncResources.StageNumber < EVENT_MIN_STAGE_LEVEL || WorldMapMenu.IsWorldMapUnlocked() == false)
				return false;

			//all completed
			if (dataManager.CurrentProgress.IsAllCompleted)
				return false;

			//event id 변경
			if (!CurrentEventId.IsNullOrEmpty() && dataManager.CheckCurrentEventId(CurrentEventId) == false)
				return false;

			// While the server is not open, only the season whose welcome cutscene was already
			// played may be entered.
			if (serverModule.IsOpened == false && BasicStorage.LastPlayedNonstopEventSeason != dataManager.CurrentSeason)
				return false;

			return true;
		}

		public bool IsEnterProcessRunning()
		{
			return enterProcessChore != null && enterProcessChore.IsExecuting;
		}

		public IEnumerator MoveToEventRegion()
		{
			if (IsEventAvailable() == false)
			{
				// Callers learn of the refusal only through this message.
				new MoveToEventRegionCompleted { Result = false }.Dispatch();
				yield break;
			}

			// The menus stay hidden after the move; the enter process shows them again.
			SetMenuAndStatusVisible(false);

			var moveChore = worldMapModule.ChangeTo(EVENT_REGION_ID, null, true, false, false);
			yield return moveChore;

			new MoveToEventRegionCompleted { Result = true }.Dispatch();
		}

		public IEnumerator ExitFromEventRegion(bool keepExternalState, bool backToLastRegion)
		{
			if (!keepExternalState)
			{
				SetMenuAndStatusVisible(false);
			}

			// Falls back to "JamieHouse" when not returning or when no last region is known.
			string regionId = backToLastRegion ? townModule.GetLastRegionId() : "JamieHouse";
			yield return worldMapModule.ChangeTo(!regionId.IsNullOrEmpty() ? regionId : "JamieHouse");

			if (!keepExternalState)
			{
				SetMenuAndStatusVisible(true);
			}
		}

		public IEnumerator PlayStage()
		{
			// Needs one battery; when the purchase does not run its success callback, stage
			// selection is not opened.
			if (BatteryPack.CanUse(1) == false)
			{
				bool result = false;
				Action funcOnSuccess = () =>
				{
					result = true;
					SoundModule.PlaySound("AddLife");
				};
				yield return BatteryPack.Buy(funcOnSuccess);
				if (result == false)
					yield break;
			}

			new StageSelectionCanvasController.OpenStageCall()
			{
				// Level is 0-based while stage numbers start at 1.
				StageNumber = dataManager.CurrentProgress.Level + 1,
				Group = GetCurrentStageGroupName()
			}.Dispatch();
		}

		public IEnumerator NoticeEventBegin(string id)
		{
			yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Begin, id, true);

			// Records when the begin notice was last popped automatically.
			BasicStorage.LastAutoPopNonstopEventDate = timeModule.UniversalTime;
			StorageModule.Save<BasicStorage>();
		}

		public IEnumerator NoticeEventEnd(string id, bool menuHideInstantly = false)
		{
			// Menus are toggled only when no town popup sequence is running.
			bool needMenuStatusChange = !townPopupSequenceModule.IsSequenceRunning();

			if (needMenuStatusChange)
			{
				SetMenuAndStatusVisible(false, menuHideInstantly);
			}

			yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.End, id);

			// Marked as shown before leaving the region so the notice is not raised again on the
			// next load.
			dataManager.SetEndNoticeShown(id);

			//vfx를 tp 2번으로 체크하지 않고 움직임을 처리하기 위함
			if (townModule.GetCurrentRegionId() == EVENT_REGION_ID)
				yield return ExitFromEventRegion(keepExternalState: true, backToLastRegion: false);

			// 예고 상자에서 시즌 종료까지 말했다면 시즌 시작도 말해줘야 한다.
			if (dataManager.EventStatus)
				yield return NoticeEventBegin(dataManager.CurrentSeason);

			if (needMenuStatusChange)
			{
				SetMenuAndStatusVisible(true);
			}
		}

		public IEnumerator NoticeEventInfo(string id)
		{
			yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Info, id);
		}

		public void TryUnlockEventRegion()
		{
			if (IsEventAvailable() == false)
				return;

			storyQuest.UnlockRegion(EVENT_REGION_ID);
		}

		/// <summary>
		/// Plays the first-ever welcome when no season was recorded, the season welcome when the
		/// season changed, and nothing otherwise; the season is recorded only after the cutscene.
		/// </summary>
		private IEnumerator TryPlayWelcomeCutscene()
		{
			string cutsceneId = string.Empty;

			if (BasicStorage.LastPlayedNonstopEventSeason.IsNullOrEmpty())
			{
				cutsceneId = FIRST_WELCOME_CUTSCENE_NAME;
			}
			else if (BasicStorage.LastPlayedNonstopEventSeason != dataManager.CurrentSeason)
			{
				cutsceneId = SEASON_FIRST_WELCOME_CUTSCENE_NAME;
			}

			if (cutsceneId.IsNullOrEmpty())
				yield break;

			yield return townCutscene.Play(cutsceneId, true, true, false, false);

			BasicStorage.LastPlayedNonstopEventSeason = dataManager.CurrentSeason;
		}

		private string GetCurrentStageGroupName()
		{
			string surffix = string.Empty;

			switch (dataManager.CurrentProgress.Phase)
			{
				case 0:
					surffix = "NonstopA";
					break;
				case 1:
					surffix = "NonstopB";
					break;
				case 2:
					surffix = "NonstopC";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// The phase picks the letter and the group is shown 1-based with two digits, so Phase
			// 1 and Group 4 give "NonstopB_G05"; a phase outside 0 to 2 throws.
			return $"{surffix}_G{dataManager.CurrentProgress.Group + 1 :D2}";
		}

		/// <summary>
		/// The menus first show the stored progress, then ProcessStageResult animates and changes
		/// it before they are shown again.
		/// </summary>
		private IEnumerator ProcessEnterEventRegion()
		{
			// 진입 시 필요한 처리가 복잡하다.

			//진입하면 계속 붙여 둔다.
			SetMenuAndStatusVisible(false, true);

			// 환영인사 컷신 재생
			yield return TryPlayWelcomeCutscene();

			// 이벤트 이용 가능 시간
			new EventTimeStatus.SetEventInfoCall()
			{
				EventInfo = dataManager.EventInfo,
			}.Dispatch();

			// 이벤트 메뉴 정보 갱신
			new NonstopEventInfoMenu.SetEventProgressCall().Dispatch();
			new PlayNonstopEventMenu.UpdateValueCall().Dispatch();

			// 직전에 완료된 게임에 대한 처리 미완료가 있다면
			yield return ProcessStageResult();

			// 메뉴 사용할 수 있게 돌려놓기
			SetMenuAndStatusVisible(true, false);

			//이벤트 진입 완료 메시지
			new EnterProcessCompleted().Dispatch();
		}

		private void SetMenuAndStatusVisible(bool visible, bool instantApply = false)
		{
			// Town input is blocked while the menus are hidden.
			TownCanvasController.SetBlockStatus(status: !visible);

			// 상태 가림
			new PlayerStatus.SetVisibleCall()
			{
				VisibleStatus = visible ? StatusType.All : StatusType.None,
				IsInstant = instantApply
			}.Dispatch();

			// 인게임 큰 메뉴 클로즈 버튼만 남겨두기
			new TownMenu.SetVisibleCall()
			{
				// Tags the menu change with this module's string form.
				Tag = ToString(),
				VisibleStatus = visible ? MenuType.All : MenuType.None,
				IsInstant = instantApply,
				ChangeEnable = true
			}.Dispatch();
		}

		/// <summary>
		/// Does nothing unless a stage outcome is pending, meaning the cleared or failed flag is
		/// set and the event is not fully completed.
		/// </summary>
		private IEnumerator ProcessStageResult()
		{
			//all completed

			if (dataManager.CurrentProgress.IsAllCompleted)
				yield break;

			// 직전 처리 대상이 없다
			if (dataManager.CurrentProgress.IsStageCleared == false && dataManager.CurrentProgress.IsStageFailed == false)
				yield break;

			// 처리 필요 상태
			// 필름 감소
			var prevPhase = dataManager.CurrentProgress.Phase;
			// Phase, level and outcome are captured before SetNextLevel or ResetLevel changes
			// them, for the play report below.
			var prevLevel = dataManager.CurrentProgress.Level;
			var isStageCleared = dataManager.CurrentProgress.IsStageCleared;

			if (dataManager.CurrentProgress.IsStageCleared)
			{
				yield return townCutscene.Play(STAGE_CLEAR_CUTSCENE_NAME, true, true, false, false);
				yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Film, true);

				// Checked before SetNextLevel so the phase-clear cutscene and reward run while the
				// cleared last-level state still holds, which IsPhaseCleared needs to grant the
				// reward.
				if (dataManager.IsLastLevel())
				{
					// 스토리 재생
					yield return townCutscene.Play(PHASE_CLEAR_CUTSCENE_NAME, true, true, false, false);

					yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Giftbox, false);

					// 축하 토스트
					yield return GainPhaseClearReward();

					if (dataManager.IsLastPhase())
					{
						// The final phase ends with the completion dialog and a move to
						// "JamieHouse".
						yield return ShowNoticeDialog(PhotoStudioInfoDialog.DialogType.Complete, CurrentEventId, false);

						yield return worldMapModule.ChangeTo("JamieHouse");
					}
					else
					{
						yield return townCutscene.Play(NEXT_PHASE_CUTSCENE_NAME, true, true, false, false);
					}
				}

				// Either advances one level, starts the next phase or marks all phases completed.
				dataManager.SetNextLevel();
			}
			else if (dataManager.CurrentProgress.IsStageFailed)
			{
				// A failure at level 0 loses no progress, so no fail cutscene or animation is
				// played.
				if (dataManager.CurrentProgress.Level > 0)
				{
					yield return townCutscene.Play(STAGE_FAIL_CUTSCENE_NAME, true, true, false, false);
					yield return ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType.Film, true);
				}
					
				// Puts the player back at level 0 of the current phase.
				dataManager.ResetLevel();
			}

			// 로깅
			syncReportModule.ReportPhotoStudioPlayed(dataManager.CurrentProgress.Group, prevPhase, dataManager.CurrentProgress.Phase, prevLevel, dataManager.CurrentProgress.Level, isStageCleared);

			// The menus are refreshed with the updated progress.
			new NonstopEventInfoMenu.SetEventProgressCall().Dispatch();
			new PlayNonstopEventMenu.UpdateValueCall().Dispatch();
		}

		private IEnumerator ShowUpdateProgressAnimation(NonstopEventInfoMenu.ProgressUIType progressUIType, bool keepMenuShown)
		{
			new NonstopEventInfoMenu.UpdateProgressCall()
			{
				ProgressUIType = progressUIType,
				KeepMenuShown = keepMenuShown
			}.Dispatch();

			// Blocks until the info menu reports that its animation finished.
			yield return WaitFor.Message<NonstopEventInfoMenu.UpdateProgressCompleted>();
		}

		private IEnumerator ShowNoticeDialog(PhotoStudioInfoDialog.DialogType type, string id, bool breakAtClosing = false)
		{
			// The dialog closes by itself or when touched outside.
			var dialog = PhotoStudioInfoDialog.Show(type, id, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

			if (breakAtClosing)
			{
				yield return DialogEx.WaitForClosing(dialog);
			}
			else
			{
				yield return DialogEx.WaitForClose(dialog);
			}
		}

		private IEnumerator GainPhaseClearReward()
		{
			UICharacterEffect characterEffect = new UICharacterEffect();
			characterEffect.Setup();
			new UICharacterEffect.Show()
			{
				ShowLeft = false,
				RightCharacterId = "justin",
				RightAnimation = CharacterAnimation.AnimType.Joy1,
				RightAnimationLoop = CharacterAnimation.AnimType.Standing,
				SortingOrder = dialogCanvas.sortingOrder + 1,
			}.Dispatch();

			// The dialog shows the phase reward before it is granted.
			yield return ShowRewardDialog(true);

			// Granted after the dialog so the grant uses the phase still stored before
			// SetNextLevel runs.
			GainEventReward(dataManager.CurrentProgress.Phase);

			new UICharacterEffect.Hide().Dispatch();
			// Finishes only after both the dialog has closed and the character effect is hidden.
			yield return WaitFor.All(
				WaitFor.Message<Dialog.Closed>(),
				WaitFor.Message<UICharacterEffect.Hidden>());
		}

		public IEnumerator ShowRewardDialog(bool isGained)
		{
			// Uses the same 1-based phase key as the data manager's reward lookup, so the dialog
			// shows what is granted.
			var rewardData = EventRewardDB.Get(dataManager.EventInfo.Id, dataManager.EventInfo.Type, dataManager.CurrentProgress.Phase + 1);
			var rewardDialog = RewardDialog.Show(
				rewardData,
				I18N.GetText(isGained ? "desc_studioClear_1" : "desc_studioReward_2"),
				I18N.GetText(isGained ? "desc_specialLevel_04" : "btn_ok"),
				DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog
			);

			yield return DialogEx.WaitForClosing(rewardDialog);
		}

		private void GainEventReward(int phase)
		{
			// When the event is no longer available, the reward is skipped without notice.
			if (IsEventAvailable() == false)
				return;

			dataManager.GainEventReward(phase);
		}
	}
}
