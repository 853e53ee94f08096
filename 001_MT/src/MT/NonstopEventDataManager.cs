/*
 * Keeps a per-season progress record for the nonstop studio event and moves it through three
 * phases of 3, 5 and 5 levels. The active event row comes from the EventInfoUpdated handler or the
 * dev commands, and every change to it broadcasts EventDataUpdated. StageStarted marks the record
 * as failed up front, so a stage that never reports StageFinished stays failed; StageFinished then
 * sets the cleared or failed flag. The region module later reads those flags and calls
 * SetNextLevel or ResetLevel, which consume them and save BasicStorage. A phase reward is paid at
 * most once per season and phase, tracked by its reward id in storage.
 */
using System;
using System.Collections;

using UnityEngine;

using Melvezo;

using MT.Common;
using MT.Model;

namespace MT
{
	/// <summary>
	/// 논스톱 스튜디오 이벤트의 데이터 처리를 담당합니다.
	/// </summary>
	public class NonstopEventDataManager : Melvezo.Module
	{
		/// <summary>
		/// 논스톱 스튜디오 이벤트의 식별 타입입니다.
		/// </summary>
		public const string EVENT_TYPE = "NonstopEvent";

		/// <summary>
		/// 논스톱 스튜디오 이벤트의 진행 페이즈가 몇 개인지를 나타냅니다.
		/// </summary>
		public const int EVENT_PHASE_COUNT = 3;

		/// <summary>
		/// 논스톱 스튜디오 이벤트의 스테이지 그룹 개수를 나타냅니다.
		/// </summary>
		public const int EVENT_GROUP_COUNT = 6;

		/// <summary>
		/// Prefix of reward ids; for season "S" and phase 1 the id is "NonstopEvent_S_1".
		/// </summary>
		private const string EVENT_REWARD_PREFIX = "NonstopEvent";
		/// <summary>
		/// Phase and level text, both shown 1-based by GetCurrentLevelText.
		/// </summary>
		private const string EVENT_LEVEL_FORMAT = "{0}-{1}";

		/// <summary>
		/// 페이즈별 레벨 개수를 나타냅니다.
		/// </summary>
		public static readonly int[] EVENT_PHASE_LEVEL_COUNT = new[] { 3, 5, 5 };

		/// <summary>
		/// 논스톱 스튜디오 이벤트의 날짜 및 진행 상황을 나타내는 행입니다.
		/// </summary>
		public EventInfoRow EventInfo { get; private set; }

		[Injection]
		private TimeModule timeModule;

		[Injection]
		private EventModule eventModule;

		[Injection]
		private SyncReportModule syncModule;

		/// <summary>
		/// 현재 시즌 ID를 구합니다.
		/// </summary>
		public string CurrentSeason => EventInfo != null ? EventInfo.Id : string.Empty;

		/// <summary>
		/// 현재 논스톱 스튜디오 이벤트 진행 중인지 여부를 구합니다.
		/// </summary>
		public bool EventStatus => EventInfo != null && eventModule.IsActiveEvent(EventInfo);

		/// <summary>
		/// 이벤트 진행 상황을 구합니다.
		/// </summary>
		public EventProgressData CurrentProgress
		{
			// Each access repeats the season lookup, so every CurrentProgress use reads the live
			// stored record.
			get
			{
				// With no active event a throwaway record is returned that is never stored, so
				// writes to it are lost.
				if (!EventStatus)
				{
					Debug.LogWarning($"{nameof(NonstopEventDataManager)}.{nameof(CurrentProgress)}, 이벤트 중이 아닌데 이벤트 프로그레스에 접근했습니다.");
					return new EventProgressData();
				}

				// The first access in a season creates a phase 0 record, which also picks a group,
				// and saves it.
				if (BasicStorage.NonstopEventProgress.ContainsKey(CurrentSeason) == false)
				{
					var initialProgressData = new EventProgressData();
					initialProgressData.InitializePhase(0);

					BasicStorage.NonstopEventProgress.Add(CurrentSeason, initialProgressData);
					StorageModule.Save<BasicStorage>();
				}

				return BasicStorage.NonstopEventProgress[CurrentSeason];
			}
		}

		/// <summary>
		/// 현재 스튜디오 이벤트 정보를 강제로 설정하여 이벤트 개최를 시뮬레이션합니다.
		/// </summary>
		[DevCommand("MT", "스튜디오 이벤트 오픈")]
		private void Dev_StartNonstopEvent()
		{
			// The dev event uses EVENT_TYPE as its id, so its season id is "NonstopEvent"; it runs
			// seven days from the current clock time.
			SetEventInfo(new EventInfoRow()
			{
				Active = true,
				Id = EVENT_TYPE,
				Type = EVENT_TYPE,
				Begin = timeModule.ClockTime,
				End = timeModule.ClockTime + TimeSpan.FromDays(7),
				IsClockTime = true,
			});
		}

		/// <summary>
		/// 현재 스튜디오 이벤트 정보를 강제로 초기화하여 이벤트 종료를 시뮬레이션합니다.
		/// </summary>
		[DevCommand("MT", "스튜디오 이벤트 종료")]
		private void Dev_EndNonstopEvent()
		{
			SetEventInfo(null);
		}

		/// <summary>
		/// 현재 스튜디오 이벤트의 진행 상황을 초기화합니다.
		/// </summary>
		[DevCommand("MT Progress", "스튜디오 이벤트 진척도 초기화")]
		private void Dev_InitializeNonstopEventProgress()
		{
			// Restarts at phase 0 with a newly chosen group; DecideGroup saves storage, then the
			// info menu is refreshed.
			CurrentProgress.InitializePhase(0);

			new NonstopEventInfoMenu.SetEventProgressCall().Dispatch();
		}

		[Handler]
		private void Hanler(EventModule.EventInfoUpdated msg)
		{
			// When no nonstop event is active and the lookup yields null, EventInfo is cleared and
			// EventStatus becomes false.
			SetEventInfo(eventModule.GetActiveEvent(EVENT_TYPE));
		}

		[Handler]
		private void Handler(StageStarted msg)
		{
			// Set before the result is known; StageFinished overwrites it.
			CurrentProgress.IsStageFailed = true;
		}

		[Handler]
		private void Handler(StageFinished msg)
		{
			// Once all phases are done, stage results no longer change the flags.
			if (CurrentProgress.IsAllCompleted)
				return;

			CurrentProgress.IsStageCleared = msg.Success;
			CurrentProgress.IsStageFailed = !msg.Success;
		}

		[Handler(ChoreScheme.Single)]
		private IEnumerator Handler(EventModule.EventStarted msg)
		{
			var eventInfo = SyncResources.Events.Find(x => x.Id == msg.EventId);
			if (eventInfo == null)
				yield break;

			// Only events of the nonstop type wait for the login return.
			if (eventInfo.Type != EVENT_TYPE)
				yield break;

			ConnectionModule.WaitForLoginReturn();
		}

		/// <summary>
		/// Takes a 0-based phase and returns false with no side effects when CanReceiveReward
		/// refuses; the reward table is keyed by the 1-based phase.
		/// </summary>
		public bool GainEventReward(int phase)
		{
			string id = $"{EVENT_REWARD_PREFIX}_{CurrentSeason}_{phase}";
			if (CanReceiveReward(id) == false)
				return false;

			var rewardData = EventRewardDB.Get(EventInfo.Id, EventInfo.Type, phase + 1);
			syncModule.GainEventReward(id, rewardData);

			//루틴에 의해 간접적으로 얻는거라 억지로 코스튬 획득리스트에 등록시켜 준다.
			foreach (var costumeItem in rewardData.CostumeItems)
			{
				CostumeStorage.CollectCostumes.Add(costumeItem);
			}

			BasicStorage.ReceivedNonstopEventRewards.Add(id);

			// Both storages are written immediately so the received-reward id and the costumes
			// persist together.
			StorageModule.SaveNow<BasicStorage>();
			StorageModule.SaveNow<CostumeStorage>();

			return true;
		}

		public bool IsLastLevel()
		{
			// Level is 0-based; phase 1 has 5 levels, so its last level is 4.
			return CurrentProgress.Level == EVENT_PHASE_LEVEL_COUNT[CurrentProgress.Phase] - 1;
		}

		public bool IsLastPhase()
		{
			return CurrentProgress.Phase == EVENT_PHASE_COUNT - 1;
		}

		/// <summary>
		/// Runs only after a cleared stage; on the last level it hands over to SetNextPhase,
		/// otherwise it advances one level.
		/// </summary>
		public void SetNextLevel()
		{
			if (CurrentProgress.IsStageCleared == false)
				return;

			if (CurrentProgress.IsAllCompleted)
				return;

			if (IsLastLevel())
				SetNextPhase();
			else
				CurrentProgress.Level++;

			// The cleared flag is consumed here; this is also the save that persists
			// IsAllCompleted set by SetNextPhase.
			CurrentProgress.IsStageCleared = false;

			StorageModule.SaveNow<BasicStorage>();
		}

		public void ResetLevel()
		{
			if (CurrentProgress.IsStageFailed == false)
				return;

			if (CurrentProgress.IsAllCompleted)
				return;

			// A failure sends the player back to level 0 of the same phase and keeps the current
			// group.
			CurrentProgress.InitializePhase(CurrentProgress.Phase, true);
			CurrentProgress.IsStageFailed = false;

			StorageModule.SaveNow<BasicStorage>();
		}

		public void SetNextPhase()
		{
			if (CurrentProgress.IsAllCompleted)
				return;

			if (IsLastPhase())
			{
				// Finishing the last phase only sets the flag; SetNextPhase does no save on this
				// path.
				CurrentProgress.IsAllCompleted = true;
				return;
			}

			// Moving to the next phase resets level and flags but keeps the group.
			CurrentProgress.InitializePhase(CurrentProgress.Phase + 1, true);

			StorageModule.SaveNow<BasicStorage>();
		}

		/// <summary>
		/// 이벤트 종료까지 남은 시간을 구합니다.
		/// </summary>
		/// <returns></returns>
		public TimeSpan GetRemainTime()
		{
			if (EventStatus == false)
				return TimeSpan.Zero;

			return EventInfo.GetRemainTimeFromClock(timeModule.ClockTime);
		}

		public bool CheckCurrentEventId(string id)
		{
			return EventInfo != null && EventInfo.Id == id;
		}

		public bool IsEndNoticeShown(string id)
		{
			// An id with no record counts as already shown, so no end notice is raised for a
			// season never played.
			if (BasicStorage.NonstopEventProgress.ContainsKey(id) == false)
			{
				Debug.Log($"{nameof(NonstopEventDataManager)}.{nameof(IsEndNoticeShown)}, 기록되지 않은 이벤트에 접근, id={id}");
				return true;
			}

			return BasicStorage.NonstopEventProgress[id].IsEndNoticeShown;
		}

		public void SetEndNoticeShown(string id)
		{
			if (BasicStorage.NonstopEventProgress.ContainsKey(id) == false)
			{
				Debug.Log($"{nameof(NonstopEventDataManager)}.{nameof(SetEndNoticeShown)}, 기록되지 않은 이벤트에 접근, id={id}");
				return;
			}

			BasicStorage.NonstopEventProgress[id].IsEndNoticeShown = true;
			StorageModule.SaveNow<BasicStorage>();
		}

		public string GetCurrentLevelText()
		{
			if (EventStatus == false)
				return "-";

			// For example, Phase 1 and Level 2 give "2-3".
			return string.Format(EVENT_LEVEL_FORMAT, CurrentProgress.Phase + 1, CurrentProgress.Level + 1);
		}

		private bool CanReceiveReward(string rewardId)
		{
			if (EventStatus == false)
				return false;

			if (IsPhaseCleared() == false)
				return false;

			if (BasicStorage.ReceivedNonstopEventRewards.Contains(rewardId))
				return false;

			return true;
		}

		private bool IsPhaseCleared()
		{
			// True only between clearing the last level of a phase and the SetNextLevel call that
			// consumes IsStageCleared, so rewards must be claimed inside that window.
			return EVENT_PHASE_LEVEL_COUNT[CurrentProgress.Phase] - 1 == CurrentProgress.Level
				&& CurrentProgress.IsStageCleared;
		}

		private void SetEventInfo(EventInfoRow rawData)
		{
			EventInfo = rawData;

			// NonstopEventModule reacts to this message by retrying the region unlock.
			new EventDataUpdated().Dispatch();
		}

		/// <summary>
		/// Stored per season id in BasicStorage.NonstopEventProgress; Phase and Level are 0-based
		/// and Group is 0 to 5.
		/// </summary>
		public class EventProgressData
		{
			public int Phase;
			public int Level;
			public int Group;

			public bool IsStageCleared;
			public bool IsStageFailed;
			public bool IsAllCompleted;

			public bool IsEndNoticeShown;

			public EventProgressData()
			{
			}

			/// <summary>
			/// Also clears IsAllCompleted and IsEndNoticeShown, so a reset record starts fresh.
			/// </summary>
			public void InitializePhase(int phase, bool keepGroup = false)
			{
				Phase = phase;
				Level = 0;

				IsStageCleared = false;
				IsStageFailed = false;
				IsAllCompleted = false;

				IsEndNoticeShown = false;

				if (keepGroup == false)
				{
					DecideGroup();
				}
			}

			private void DecideGroup()
			{
				// The first group ever is random in 0 to 5 (the upper bound is exclusive); later
				// ones rotate through the stored last group, so 5 is followed by 0.
				if (BasicStorage.LastPlayedNonstopEventGroup == -1)
					Group = UnityEngine.Random.Range(0, EVENT_GROUP_COUNT);
				else
					Group = (BasicStorage.LastPlayedNonstopEventGroup + 1) % EVENT_GROUP_COUNT;

				BasicStorage.LastPlayedNonstopEventGroup = Group;

				StorageModule.SaveNow<BasicStorage>();
			}
		}

		/// <summary>
		/// Dispatched around a stage so the flags above record its outcome.
		/// </summary>
		public class StageStarted : MessageBase { }

		public class StageFinished : MessageBase
		{
			public bool Success;
		}

		public class EventDataUpdated : MessageBase { }
	}
}
