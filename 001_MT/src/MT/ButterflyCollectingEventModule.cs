/*
 * Runs a timed butterfly-collecting event: it starts the event from the server's active event
 * list, persists its id, dates and counts in StashStorage, and counts butterflies reported through
 * AddButterflyQuery while the event window is open. OpenDialogReq drives the user-facing flow, a
 * warm-up gauge until ENTER_RANKING_COUNT butterflies, then a ranking that mixes eventRanking
 * entries with up to nine friends. Once the end date passes, the next dialog request shows the
 * final ranking, grants any rank reward and wipes the stored event so CheckEvent can start the
 * next one. StateChanged is dispatched after each change so listeners can refresh.
 */
namespace MT
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Dest.Math;
	using Melvezo;
	using MT.Common;
	using MT.Model;
	using MT.Protocol;
	using Random = UnityEngine.Random;
	using TimeSpan = System.TimeSpan;


	public class ButterflyCollectingEventModule : Melvezo.Module
	{
		/// <summary>
		/// Request that opens the event dialog; Manual set to true skips the once-per-day
		/// suppression in the handler.
		/// </summary>
		public class OpenDialogReq : Melvezo.SuccessRequestBase
		{
			public bool Manual;
		}

		/// <summary>
		/// Query adding Count butterflies; the handler answers false when the event window is not
		/// open.
		/// </summary>
		public class AddButterflyQuery : Melvezo.QueryBase
		{
			public int Count;
		}

		public class StateChanged : Melvezo.MessageBase
		{
		}

		/// <summary>
		/// Values returned by GetEventState, in the order the event moves through them.
		/// </summary>
		public enum State
		{
			None,
			Enter,
			Ranking,
			Reward,
			Ended
		}


		[SceneObject("UIRoot/PlayerStatusCanvas")]
		private RectTransform itemFlyCanvasTr;

		[Injection]
		private TimeModule timeModule;
		[Injection]
		private EventModule eventModule;
		[Injection]
		private SyncReportModule syncReportModule;
		[Injection]
		private MailModule mailModule;


		/// <summary>
		/// Id under which the local player's own entry is kept in eventRanking.
		/// </summary>
		public const string USER_ID = "{User}";
		private const int ENTER_RANKING_COUNT = 10;
		private const string EVENT_ID = "butterflyCollectingEvent";

		/// <summary>
		/// One message instance is reused for every dispatch instead of allocating a new one per
		/// change.
		/// </summary>
		private StateChanged stateChangedMsg = new StateChanged();
		private ButterflyCollectingEventRanking eventRanking = new ButterflyCollectingEventRanking();
		private Ranking friendRanking = new Ranking();


		/// <summary>
		/// Each of the following properties reads and writes StashStorage directly, so values
		/// survive restarts and are removed together by ClearEventData.
		/// </summary>
		public string EventId
		{
			get { return StashStorage.GetString("ButterflyCollectingEvent_EventId", string.Empty); }
			set { StashStorage.SetString("ButterflyCollectingEvent_EventId", value); }
		}


		public DateTime EventBeginDateUtc
		{
			get { return StashStorage.GetDateTime("ButterflyCollectingEvent_BeginDate", DateTime.MinValue); }
			set { StashStorage.SetDateTime("ButterflyCollectingEvent_BeginDate", value); }
		}


		public DateTime EventEndDateUtc
		{
			get { return StashStorage.GetDateTime("ButterflyCollectingEvent_EndDate", DateTime.MinValue); }
			set { StashStorage.SetDateTime("ButterflyCollectingEvent_EndDate", value); }
		}


		public int CollectedCount
		{
			get { return StashStorage.GetInt("ButterflyCollectingEvent_CollectedCount", 0); }
			set { StashStorage.SetInt("ButterflyCollectingEvent_CollectedCount", value); }
		}


		/// <summary>
		/// Count the player has already seen on a dialog; the gap up to CollectedCount is what the
		/// gauge animates and what the dialog uses to decide whether to reopen.
		/// </summary>
		public int LastCheckedCount
		{
			get { return StashStorage.GetInt("ButterflyCollectingEvent_LastCheckedCount", 0); }
			set { StashStorage.SetInt("ButterflyCollectingEvent_LastCheckedCount", value); }
		}


		/// <summary>
		/// JSON form of friendRanking, rewritten by UpdateRanking and restored in OnRegistered so
		/// friend entries keep the same members between sessions.
		/// </summary>
		public string FriendRankingCache
		{
			get { return StashStorage.GetString("ButterflyCollectingEventRanking_FriendRankingCache", string.Empty); }
			set {StashStorage.SetString("ButterflyCollectingEventRanking_FriendRankingCache", value); }
		}


		public override void OnRegistered()
		{
			this.eventRanking.Setup();
			this.friendRanking.Setup();
			// The friend ranking is restored from the cache before CheckEvent, so it already holds
			// stored entries when the first ranking update runs.
			this.friendRanking.FromJson(this.FriendRankingCache);

			this.CheckEvent();
		}


		public override void Update()
		{
			// Dialog entities are not updated until server time is known, since the dialog shows
			// the event end date.
			if(!this.timeModule.IsInitialized)
			{
				return;
			}

			EntitySystem.Update<ButterflyCollectingEventDialog>();
		}


		public override void OnUnregistering()
		{
			Smart.Cleanup(ref this.eventRanking);
			Smart.Cleanup(ref this.friendRanking);
		}


		/// <summary>
		/// Time becoming available is the earliest point at which CheckEvent can pass its first
		/// gate.
		/// </summary>
		[Handler]
		private void Handler(TimeModule.Initialized msg)
		{
			this.CheckEvent();
		}


		/// <summary>
		/// After each sync reply, checks again whether a new active event can be started.
		/// </summary>
		[ReplyHandler]
		private void Handler(SyncReqV2 req)
		{
			this.CheckEvent();
		}


		[Handler]
		private bool Handler(AddButterflyQuery qry)
		{
			// Butterflies caught outside the begin/end window are rejected and not counted.
			if(this.IsEventInProgress())
			{
				this.CollectedCount += qry.Count;
				// Saved immediately and reported to the server with the running total, not the
				// delta.
				StorageModule.SaveNow<StashStorage>();
				this.stateChangedMsg.Dispatch();

				this.syncReportModule.ReportButterflyCatched(this.EventId, this.CollectedCount);
				return true;
			}

			return false;
		}


		[RequestHandler]
		private IEnumerator Handler(OpenDialogReq req)
		{
			// With no activated event, replies without setting Success.
			if(!this.CheckEvent())
			{
				yield return Exit.Reply(req);
			}


			// An activated event outside its window means it has ended, so this branch shows the
			// final results, pays out and clears it.
			if(!this.IsEventInProgress())
			{
				this.UpdateRanking();

				RankingInfo userRanking = this.eventRanking.Get(USER_ID);
				// Score is raised to the collected count only for the enter-ranking dialog, then
				// set back to LastCheckedCount so that ShowRankingDialog opens at the old score
				// and moves it to CollectedCount after opening.
				userRanking.Score = this.CollectedCount;
				this.eventRanking.Update(userRanking, true);

				yield return ChoreReturn.Call(this.ShowEnterRankingDialog(true, true));

				userRanking.Score = this.LastCheckedCount;
				this.eventRanking.Update(userRanking, true);

				yield return this.ShowRankingDialog();

				yield return this.FinishEvent();

				// After FinishEvent clears storage, a new active event can start right away.
				this.CheckEvent();

				req.Success = true;
				yield return Exit.Reply(req);
			}


			// Automatic requests are shown at most once per UTC day, unless more butterflies were
			// collected since the last dialog; Manual requests always show.
			bool isDisplayedToday = BasicStorage.LastButterflyCollectingEventDialogDisplayedTime.Date == this.timeModule.UniversalTime.Date;
			bool isCollectedMore = this.CollectedCount > this.LastCheckedCount;
			if(!req.Manual && isDisplayedToday && !isCollectedMore)
			{
				yield return Exit.Reply(req);
			}


			yield return this.ShowDialogChore();

			req.Success = true;
			yield return Exit.Reply(req);
		}


		#region DevCommands
		/// <summary>
		/// Developer command: finishes any current event, then starts a test event of the entered
		/// number of hours from now and opens its dialog.
		/// </summary>
		[DevCommand("MT Progress", "나비 채집 이벤트 강제 설정")]
		private IEnumerator DevCommand_Start()
		{
			if(this.IsEventActivated())
			{
				BasicDialog dialog = BasicDialog.Show(string.Empty, "이미 진행중인 나비 채집 이벤트가 있습니다.\n종료하고 진행하시겠습니까?", "확인", "취소", DialogOptions.AutoClose);
				yield return DialogEx.WaitForClose(dialog);

				if(!dialog.IsConfirmed)
				{
					yield break;
				}
			}

			yield return FinishEvent();


			InputDialog input = InputDialog.Show("이벤트 기간 입력 (시간 단위)", string.Empty, "확인");
			input.Input = "72";
			yield return DialogEx.WaitForClose(input);

			if(!input.IsConfirmed || input.Input.IsNullOrEmpty())
			{
				yield break;
			}

			double eventHour = Convert.ToDouble(input.Input);
			TimeSpan eventTimeSpan = TimeSpan.FromHours(eventHour);

			// The test id includes the current time, so each test event gets a different id.
			this.StartEvent("ButterflyCollectingEvent_TEST_" + this.timeModule.UniversalTime, this.timeModule.UniversalTime, this.timeModule.UniversalTime + eventTimeSpan);
			NotificationModule.ShowMessage("나비 채집 이벤트가 설정되었습니다. " + this.EventBeginDateUtc.ToLocalTime() + " ~ " + this.EventEndDateUtc.ToLocalTime(), 4.0f, false);


			yield return DevCommand_OpenDialog();
		}


		/// <summary>
		/// Developer command: moves the event window so that the entered fraction of it has already
		/// elapsed while keeping its total length.
		/// </summary>
		[DevCommand("MT Progress", "나비 채집 이벤트 진행률 변경")]
		private IEnumerator DevCommand_ChangeProgress()
		{
			if(!this.IsEventActivated())
			{
				NotificationModule.ShowMessage("나비 채집 이벤트가 진행중이 아닙니다.", 4.0f, false);
				yield break;
			}


			InputDialog input = InputDialog.Show("이벤트 진행률 입력 (0 ~ 1)", string.Empty, "확인");
			input.Input = "72";
			yield return DialogEx.WaitForClose(input);

			if(!input.IsConfirmed || input.Input.IsNullOrEmpty())
			{
				yield break;
			}

			double progress = Convert.ToDouble(input.Input);
			if(progress < 0.0 || progress > 1.0)
			{
				NotificationModule.ShowMessage("입력 범위 초과", 4.0f, false);
				yield break;
			}


			// Example: a 72-hour event with progress 0.25 gives begin = now - 18h and end = now +
			// 54h.
			TimeSpan totalTimeSpan = this.EventEndDateUtc - this.EventBeginDateUtc;
			TimeSpan prevTimeSpan = TimeSpan.FromHours(totalTimeSpan.TotalHours * (progress));
			TimeSpan nextTimeSpan = TimeSpan.FromHours(totalTimeSpan.TotalHours * (1.0 - progress));

			this.EventBeginDateUtc = this.timeModule.UniversalTime - prevTimeSpan;
			this.EventEndDateUtc = this.timeModule.UniversalTime + nextTimeSpan;
			StorageModule.SaveNow<StashStorage>();

			NotificationModule.ShowMessage("나비 채집 이벤트 기간이 변경되었습니다. " + this.EventBeginDateUtc.ToLocalTime() + " ~ " + this.EventEndDateUtc.ToLocalTime(), 4.0f, false);
		}


		/// <summary>
		/// Developer command: overwrites CollectedCount, then saves and reports it like a normal
		/// catch.
		/// </summary>
		[DevCommand("MT Progress", "나비 채집 이벤트 채집수 설정")]
		private IEnumerator DevCommand_SetCollectCount()
		{
			if(!this.IsEventActivated())
			{
				NotificationModule.ShowMessage("나비 채집 이벤트가 진행중이 아닙니다.", 4.0f, false);
				yield break;
			}


			InputDialog input = InputDialog.Show("변경할 나비 채집수 입력 (현재 수집된 나비 수 = " + this.CollectedCount + ")", string.Empty, "확인");
			input.Input = this.CollectedCount.ToString();
			yield return DialogEx.WaitForClose(input);

			if(!input.IsConfirmed || input.Input.IsNullOrEmpty())
			{
				yield break;
			}

			this.CollectedCount = Convert.ToInt32(input.Input);
			StorageModule.SaveNow<StashStorage>();

			this.syncReportModule.ReportButterflyCatched(this.EventId, this.CollectedCount);
			NotificationModule.ShowMessage("채집된 나비수를 " + this.CollectedCount + "로 변경했습니다.", 4.0f, false);
			this.stateChangedMsg.Dispatch();
		}


		/// <summary>
		/// Developer command: sends a Manual OpenDialogReq, so the daily suppression does not
		/// apply.
		/// </summary>
		[DevCommand("MT Progress", "나비 채집 이벤트 창 띄우기")]
		private IEnumerator DevCommand_OpenDialog()
		{
			if(!this.IsEventActivated())
			{
				NotificationModule.ShowMessage("나비 채집 이벤트가 진행중이 아닙니다.", 4.0f, false);
				yield break;
			}

			var req = new OpenDialogReq { Manual = true };
			yield return WaitFor.Reply(req);
		}


		/// <summary>
		/// Developer command: ends the event via FinishEvent, including the reward dialog when the
		/// player has a reward rank.
		/// </summary>
		[DevCommand("MT Progress", "나비 채집 이벤트 종료")]
		private IEnumerator DevCommand_ClearEvent()
		{
			if(!this.IsEventActivated())
			{
				NotificationModule.ShowMessage("나비 채집 이벤트가 진행중이 아닙니다.", 4.0f, false);
				yield break;
			}

			yield return FinishEvent();

			NotificationModule.ShowMessage("나비 채집 이벤트를 종료했습니다.", 4.0f, false);
		}
		#endregion

		/// <summary>
		/// Picks warm-up or ranking by LastCheckedCount, then stamps the display time used by the
		/// once-per-day check.
		/// </summary>
		private IEnumerator ShowDialogChore()
		{
			if(this.LastCheckedCount < ENTER_RANKING_COUNT)
			{
				yield return this.ShowWarmUpDialog();
			}
			else
			{
				yield return this.ShowRankingDialog();
			}


			this.stateChangedMsg.Dispatch();


			BasicStorage.LastButterflyCollectingEventDialogDisplayedTime = this.timeModule.UniversalTime;
			StorageModule.Save<BasicStorage>();
		}


		/// <summary>
		/// Shows the warm-up dialog and animates its gauge from LastCheckedCount to CollectedCount,
		/// capped by ENTER_RANKING_COUNT.
		/// </summary>
		private IEnumerator ShowWarmUpDialog()
		{
			// Input stays blocked while the gauge animates and is allowed again only once the
			// animation has finished.
			InputBlockModule.Block();
			ButterflyCollectingEventDialog dialog = ButterflyCollectingEventDialog.Show(I18N.GetFormatText("desc_butterflyCollectionReward_4", ENTER_RANKING_COUNT), this.EventEndDateUtc, I18N.GetText("desc_butterflyCollectionReward_2"), I18N.GetText("btn_ok"), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
			dialog.SetRankingMode(false, true);
			yield return DialogEx.WaitForOpening(dialog);


			// Wait a frame
			yield return WaitFor.Update();
			dialog.SetProgress(0, this.LastCheckedCount, ENTER_RANKING_COUNT);
			yield return DialogEx.WaitForOpen(dialog);


			// Gauge progress
			SoundModule.PlaySound("QuestProgress");

			const float PROGRESS_SPEED = 2.0f;
			// Duration grows with the number of new butterflies: 2.0 per butterfly divided by
			// ENTER_RANKING_COUNT, so going from 3 to 7 gives 2.0 * 4 / 10 = 0.8.
			float progressDuration = PROGRESS_SPEED * (this.CollectedCount - this.LastCheckedCount);

			TimeTracker tracker = TimeTracker.Create(progressDuration * 1.0f / ENTER_RANKING_COUNT, ClockType.UnityFrameTime);
			while(!tracker.IsIntervalOver)
			{
				float t = Easing.Linear(tracker.IntervalRate01);
				float value = Mathf.Lerp(this.LastCheckedCount, this.CollectedCount, t);
				dialog.SetProgress(0, value, ENTER_RANKING_COUNT);
				yield return WaitFor.Update();
			}

			// Sets the final value exactly, since the last interpolated frame may stop short of
			// it.
			dialog.SetProgress(0, this.CollectedCount, ENTER_RANKING_COUNT);
			SoundModule.PlaySound("QuestProgressEnd");


			// Wait until dialog is closed
			InputBlockModule.Allow(false);
			yield return DialogEx.WaitForClosing(dialog);


			// Process reward, show enter ranking dialog and show ranking dialog
			if(this.CollectedCount >= ENTER_RANKING_COUNT)
			{
				Transform rewardTr = dialog.Tr.FindChildByPath("Progress/heart");
				yield return this.ProcessReward(rewardTr);
				yield return ChoreReturn.Call(this.ShowEnterRankingDialog(false, true));
				yield return this.ShowRankingDialog();
			}
			else
			{
				// Below the threshold, the count is stored as seen so that the next gauge starts
				// from here.
				this.LastCheckedCount = this.CollectedCount;
				StorageModule.SaveNow<StashStorage>();
			}
		}


		/// <summary>
		/// Shows the ranking-entry dialog and returns whether it was confirmed; for a finished
		/// event the button text depends on whether the player ranks within ENTER_RANKING_COUNT.
		/// </summary>
		private IEnumerator<ChoreReturn<bool>> ShowEnterRankingDialog(bool isFinished, bool hideCloseButton)
		{
			string okButtonTextId;
			if(isFinished)
			{
				okButtonTextId = this.eventRanking.Get(USER_ID).Rank <= ENTER_RANKING_COUNT ? "desc_advertise_08" : "btn_ok";
			}
			else
			{
				okButtonTextId = "btn_showRanking";
			}

			ButterflyCollectingEventDialog dialog = ButterflyCollectingEventDialog.Show(I18N.GetText("desc_butterflyCollectionReward_3"), this.EventEndDateUtc, I18N.GetText("desc_butterflyCollectionReward_2"), I18N.GetText(okButtonTextId), hideCloseButton ? DialogOptions.AutoClose : DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
			dialog.SetRankingMode(true, hideCloseButton);

			yield return ChoreReturn.Control(DialogEx.WaitForClose(dialog));
			yield return ChoreReturn.Return(dialog.IsConfirmed);
		}


		/// <summary>
		/// Rebuilds the ranking, opens the dialog, then raises the player's score from
		/// LastCheckedCount (set by UpdateRanking) to CollectedCount while the dialog is open.
		/// </summary>
		private IEnumerator ShowRankingDialog()
		{
			this.UpdateRanking();

			ButterflyCollectingEventRankingDialog dialog = ButterflyCollectingEventRankingDialog.Show(DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
			yield return DialogEx.WaitForOpen(dialog);


			RankingInfo userRanking = this.eventRanking.Get(USER_ID);
			userRanking.Score = this.CollectedCount;
			this.eventRanking.Update(userRanking, true);

			// The shown count becomes the checked count, so the next automatic request is skipped
			// unless more butterflies arrive.
			this.LastCheckedCount = this.CollectedCount;
			StorageModule.SaveNow<StashStorage>();


			yield return DialogEx.WaitForClose(dialog);
		}


		/// <summary>
		/// Flies a heart from rewardTr to the status canvas and adds 30 minutes of infinite hearts.
		/// </summary>
		private IEnumerator ProcessReward(Transform rewardTr)
		{
			// The status layer is raised above dialogs for the flight and lowered again after a
			// 0.3 second pause at the end.
			new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = true }.Dispatch();
			HeartStatus heart = EntitySystem.Get<HeartStatus>();
			heart.SetTrackMode(false, Heart.CurrentState);


			var flyDataList = new List<TownUtility.ItemFlyData>();
			flyDataList.Add(new TownUtility.ItemFlyData { Type = TownUtility.ItemFlyType.Heart, Tr = rewardTr, KeepTrVisibleStatus = true,CanvasTr = this.itemFlyCanvasTr });
			Chore flyChore = Chore.Execute(TownUtility.ItemFlyChore(flyDataList, 0.0f));
			yield return WaitFor.Chore(flyChore);

			this.LastCheckedCount = this.CollectedCount;
			StorageModule.SaveNow<StashStorage>();
			Heart.AddInifiniteTime(new TimeSpan(0, 30, 0));
			heart.SetTrackMode(true);
			yield return WaitFor.Seconds(0.3f);
			new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = false }.Dispatch();
		}


		/// <summary>
		/// An event counts as activated when all three keys exist; dates are looked up in the
		/// long-valued key table where SetDateTime stores them.
		/// </summary>
		public bool IsEventActivated()
		{
			return StashStorage.StringKeys.ContainsKey("ButterflyCollectingEvent_EventId")
					&& StashStorage.LongKeys.ContainsKey("ButterflyCollectingEvent_BeginDate")
					&& StashStorage.LongKeys.ContainsKey("ButterflyCollectingEvent_EndDate");
		}


		public bool IsEventInProgress()
		{
			if(!this.IsEventActivated())
			{
				return false;
			}

			// The window includes the begin time and excludes the end time.
			return this.timeModule.UniversalTime >= this.EventBeginDateUtc && this.timeModule.UniversalTime < this.EventEndDateUtc;
		}


		/// <summary>
		/// True only when the player has an entry in eventRanking whose rank is ENTER_RANKING_COUNT
		/// or better.
		/// </summary>
		public bool IsExistReward()
		{
			if(!this.eventRanking.IsExist(USER_ID))
			{
				return false;
			}

			return this.eventRanking.Get(USER_ID).Rank <= ENTER_RANKING_COUNT;
		}


		/// <summary>
		/// None when nothing is stored; during the window Enter below the threshold, otherwise
		/// Ranking; after the window Reward or Ended, depending on IsExistReward.
		/// </summary>
		public State GetEventState()
		{
			if(!this.IsEventActivated())
			{
				return State.None;
			}
			else
			{
				if(this.IsEventInProgress())
				{
					if(this.LastCheckedCount < ENTER_RANKING_COUNT)
					{
						return State.Enter;
					}
					else
					{
						return State.Ranking;
					}
				}
				else
				{
					if(this.IsExistReward())
					{
						return State.Reward;
					}
					else
					{
						return State.Ended;
					}
				}
			}
		}


		/// <summary>
		/// Clears an ended event only when no reward is pending; an event with a pending reward is
		/// kept for FinishEvent.
		/// </summary>
		public void TryClearEvent()
		{
			if(this.IsEventActivated() && !this.IsEventInProgress() && !this.IsExistReward())
			{
				this.ClearEventData();
				this.stateChangedMsg.Dispatch();
			}
		}


		/// <summary>
		/// Ranks 1 to ENTER_RANKING_COUNT map to reward rows 1 to 4, with 4 and below sharing row
		/// 4: rank 2 gives 2, rank 7 gives 4, and rank 0 or 11 gives null.
		/// </summary>
		public EventRewardDB.Item GetRewardData(int rank)
		{
			if(rank < 1 || rank > ENTER_RANKING_COUNT)
			{
				return null;
			}

			int dbRank = Mathf.Clamp(rank, 1, 4);
 			return EventRewardDB.Get(EVENT_ID, EVENT_ID, dbRank);
		}


		/// <summary>
		/// Returns true when an event is stored or was just started; a stored event takes
		/// precedence over the server's list, so a new event cannot replace it until it is cleared.
		/// </summary>
		private bool CheckEvent()
		{
			if(!this.timeModule.IsInitialized)
			{
				return false;
			}


			// Below stage 17 the event is neither started nor shown.
			if(SyncResources.StageNumber < 17)
			{
				return false;
			}


			if(this.IsEventActivated())
			{
				return true;
			}


			EventInfoRow evt = this.eventModule.GetActiveEvent("ButterflyCollectingEvent");
			if(evt == null)
			{
				return false;
			}


			this.StartEvent(evt.Id, evt.UtcBegin, evt.UtcEnd);
			return true;
		}


		/// <summary>
		/// Starting resets both counts to zero, so a new event never inherits progress from an
		/// earlier one.
		/// </summary>
		private void StartEvent(string eventId, DateTime beginDateUtc, DateTime endDateUtc)
		{
			this.EventId = eventId;
			this.EventBeginDateUtc = beginDateUtc;
			this.EventEndDateUtc = endDateUtc;
			this.CollectedCount = 0;
			this.LastCheckedCount = 0;

			StorageModule.SaveNow<StashStorage>();
			this.stateChangedMsg.Dispatch();
		}


		/// <summary>
		/// Reads the id and the reward before ClearEventData, because clearing removes the stored
		/// id and empties eventRanking.
		/// </summary>
		private IEnumerator FinishEvent()
		{
			string eventId = this.EventId;
			EventRewardDB.Item rewardData = null;
			if(this.IsExistReward())
			{
				RankingInfo rankInfo = this.eventRanking.Get(USER_ID);
				rewardData = this.GetRewardData(rankInfo.Rank);

				RewardDialog rewardDialog = RewardDialog.Show(rewardData, I18N.GetText("desc_butterflyCollectionReward_5"), I18N.GetText("desc_specialLevel_04"), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
				yield return DialogEx.WaitForClose(rewardDialog);
			}


			this.ClearEventData();


			if(rewardData != null)
			{
				// The reward is reported only after the reward dialog has closed and the local
				// data has been cleared.
				this.syncReportModule.GainEventReward(eventId, rewardData);
			}


			this.stateChangedMsg.Dispatch();
		}


		private void ClearEventData()
		{
			StashStorage.RemoveString("ButterflyCollectingEvent_EventId");
			StashStorage.RemoveTime("ButterflyCollectingEvent_BeginDate");
			StashStorage.RemoveTime("ButterflyCollectingEvent_EndDate");
			StashStorage.RemoveInt("ButterflyCollectingEvent_CollectedCount");
			StashStorage.RemoveInt("ButterflyCollectingEvent_LastCheckedCount");
			StashStorage.RemoveString("ButterflyCollectingEventRanking_FriendRankingCache");
			StorageModule.SaveNow<StashStorage>();


			// Resetting the display time keeps the next event's first automatic dialog from being
			// suppressed by the same-day check.
			BasicStorage.LastButterflyCollectingEventDialogDisplayedTime = DateTime.MinValue;
			StorageModule.Save<BasicStorage>();


			this.eventRanking.Clear();
			this.friendRanking.Clear();
		}


		/// <summary>
		/// Builds eventRanking from the generated entries, up to nine friends in the same event and
		/// the player's own entry, then saves.
		/// </summary>
		private void UpdateRanking()
		{
			if(!this.eventRanking.IsExistRanking())
			{
				this.eventRanking.StartNewRanking();
			}


			TimeSpan ts = this.timeModule.UniversalTime - this.EventBeginDateUtc;
			double eventHour = ts.TotalHours;
			// Thresholds are 23, 47 and 71 hours after begin; index i proceeds only while
			// ProceedCount equals i, so at hour 50 with ProceedCount 0 the first pass proceeds,
			// and the second only if that call moved ProceedCount to 1.
			for(int i = 0; i < 3; i++)
			{
				if(eventHour > 23 + i * 24 && this.eventRanking.ProceedCount == i)
				{
					this.eventRanking.ProceedRanking();
				}
			}

			this.eventRanking.CreateRankingInfos();


			// Only friends with a positive count who are in this same event id qualify; shuffling
			// makes the friends picked vary between calls.
			List<Friend> friendList = this.mailModule.Friends.Where(friend => friend.ButterflyCatchCount > 0 && friend.ButterflyEventId == this.EventId).ToList();
			friendList.Shuffle();
			for(int i = 0; i < Mathf.Min(friendList.Count, 9); i++)
			{
				if(this.friendRanking.GetCount() >= 9)
				{
					break;
				}


				// A friend more than 500 ahead of the player is dropped or not added: for example
				// 620 against 100 gives 520.
				bool needRemove = friendList[i].ButterflyCatchCount - this.CollectedCount > 500;
				bool exist = this.friendRanking.IsExist(friendList[i].Npsn);
				if(needRemove && exist)
				{
					this.friendRanking.Remove(friendList[i].Npsn);
				}
				else if(!needRemove && !exist)
				{
					this.friendRanking.Add(new RankingInfo
					{
						Id = friendList[i].Npsn,
						IsFriend = true,
					});
				}
			}


			this.eventRanking.Recalculate();
			// One tail entry of eventRanking is dropped per friend entry, before the friend
			// entries are merged in.
			for(int i = 0; i < this.friendRanking.GetCount(); i++)
			{
				this.eventRanking.RemoveAt(this.eventRanking.GetCount() - 1);
			}


			foreach(Friend content in friendList)
			{
				if(!this.friendRanking.IsExist(content.Npsn))
				{
					continue;
				}


				Melvezo.ToyModule.FacebookUserInfo toyInfo = this.mailModule.FindToyFriendByNpsn(content.Npsn);
				RankingInfo friendRankingInfo = this.friendRanking.Get(content.Npsn);
				// Names and scores are refreshed only for friends in this call's list who are
				// still kept in friendRanking.
				friendRankingInfo.DisplayName = toyInfo == null ? "?????" : toyInfo.Name;
				friendRankingInfo.Score = content.ButterflyCatchCount;
				this.friendRanking.AddOrUpdate(friendRankingInfo);
			}


			// The cache is rewritten only when the friend ranking reports a change.
			if(this.friendRanking.IsDirty)
			{
				this.friendRanking.Recalculate();
				this.FriendRankingCache = this.friendRanking.ToJson();
			}


			this.eventRanking.MergeFrom(this.friendRanking);
			// The player's entry uses LastCheckedCount; callers that want the collected count set
			// it afterwards.
			this.eventRanking.AddOrUpdate(new RankingInfo
			{
				Id = USER_ID,
				DisplayName = string.Empty,
				Score = this.LastCheckedCount
			});

			this.eventRanking.Recalculate();


			StorageModule.SaveNow<StashStorage>();
		}
	}
}
