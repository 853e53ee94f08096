/*
 * Runs one stage's move budget, stability tracking and finish flow, driven mostly by message
 * handlers. Handlers for player actions call WaitIdle to mark the board unstable and then use up
 * moves. Each Update pumps the entity systems in a fixed order and, while waiting, dispatches
 * Stabled once generators, portals, bombs, matches and deployed tiles are all idle. Running out of
 * moves or completing every objective calls Finish, and AddActionCount can reopen a finished stage
 * through Resume.
 */
using Melvezo;
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Linq;

namespace MT
{
	public class Stage : EntityBase
	{
		#region Message

		/// <summary>
		/// CheckActionCount dispatches this from one reused instance; UpdateDisplayOnly is true
		/// only for refreshes from AddActionCountChore.
		/// </summary>
		public class ActionCountChanged : MessageBase
		{
			public int ActionCount;
			public int MaxActionCount;
			public bool UpdateDisplayOnly;	// 화면만 갱신하기 위한 값
		}

		/// <summary>
		/// 배치 및 이동이 끝난 뒤 초기화되고난 뒤의 이벤트 입니다.
		/// </summary>
		public class Stabled : MessageBase
		{
		}

		/// <summary>
		/// 배치 및 이동이 시작되었을 때의 이벤트입니다.
		/// </summary>
		public class Unstabled : MessageBase
		{
		}

		/// <summary>
		/// 스테이지가 종료되었음을 알리는 이벤트입니다.
		/// </summary>
		public class Finished : MessageBase
		{
			public int StageNumber;
			public bool IsCleared;
		}

		/// <summary>
		/// 스테이지 종료 후 재개했음을 알립니다.
		/// </summary>
		public class Continue : MessageBase
		{
		}

		public class TileDeployed : MessageBase
		{
		}

		/// <summary>
		/// 타일 배치가 끝남을 알립니다.
		/// </summary>
		public class DeployFinished : MessageBase
		{
		}

		public class Paused : MessageBase
		{
		}

		public class Resumed : MessageBase
		{
		}

		/// <summary>
		/// 행동력 증가가 모두 끝났을 때 호출됩니다.
		/// </summary>
		public class ActionCountAddEnded : MessageBase
		{
		}

		/// <summary>
		/// 임의로 스테이지를 강제종료시킵니다.
		/// </summary>
		public class DevForceFinish : MessageBase
		{
			public bool Success;
		}

		public class ClearReserved : MessageBase
		{
		}

		#endregion

		#region Query

		/// <summary>
		/// This class's StateQuery handler answers it by copying IsStable.
		/// </summary>
		public class StateQuery : QueryBase
		{
			public bool IsStable;
		}

		#endregion

		[Injection]
		private StageAdjustModule stageAdjustModule;
		[Injection]
		private StageData stageData;

		[Injection]
		private ToyModule toyModule;

		[GameObject("2DRoot", "Stage")]
		private Transform stageTr;

		#region Property

		/// <summary>
		/// 소비된 행동력입니다.
		/// </summary>
		public int ActionCount { get; private set; }

		/// <summary>
		/// AdjustActionCount sets this during Setup, and AddActionCountChore raises it one move at
		/// a time.
		/// </summary>
		public int MaxActionCount { get; private set; }

		/// <summary>
		/// 잔여 행동력입니다.
		/// </summary>
		public int RemainActionCount { get { return Mathf.Max(MaxActionCount - ActionCount, 0); } }

		public bool IsStable { get; private set; }

		/// <summary>
		/// 현재 스테이지의 클리어 여부입니다.
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// 배치된 타일 수입니다.
		/// </summary>
		public int DeployedTileCount { get; private set; }

		/// <summary>
		/// 스테이지의 종료 여부입니다.
		/// </summary>
		public bool IsFinished { get; private set; }

		/// <summary>
		/// 스테이지 클리어가 연출중인지 체크합니다.
		/// </summary>
		public bool IsStageClearProcessing { get; private set; }

		private bool isPaused;
		/// <summary>
		/// Stage Update를 멈춥니다.
		/// true시 Paused Mesg, false시 Resumed Mesg가 dispatch 됨
		/// n게임, 행동력 추가 연출 등에 사용됨
		/// </summary>
		public bool IsPaused
		{
			get { return isPaused; }
			// Assigning the current value again returns early, so Paused or Resumed is dispatched
			// only on a real change.
			set
			{
				if(isPaused == value)
					return;

				isPaused = value;

				if(isPaused)
					new Paused().Dispatch();
				else
					new Resumed().Dispatch();
			}
		}
		#endregion

		/// <summary>
		/// These instances are reused for every dispatch, so each change overwrites the fields
		/// handlers see.
		/// </summary>
		private ActionCountChanged actionCountChangedMsg = new ActionCountChanged();
		private Stabled stabledMsg = new Stabled();
		private Unstabled unstabledMsg = new Unstabled();

		/// <summary>
		/// WaitIdle sets this flag and Update clears it once the board is idle; while it is false,
		/// Update skips the idle scan.
		/// </summary>
		private bool waitForIdle;

		public void Setup()
		{
			BeginSetup();

			ActionCount = 0;
			// ActionCount is zeroed here, and the limit is computed separately; later checks
			// compare the two.
			AdjustActionCount();

			UpdateLastStageStartTime();

			// Starts the first stability wait, so Stabled is dispatched once the initial board
			// settles.
			WaitIdle();

			ApplyTestTimeScale();

			EndSetup();
		}

		protected override void OnCleanup()
		{
			// This runs before Success is reset below, so the reserve check sees the stage result.
			if (stageData.PlayInfo.IsNonstopStage())
			{
				BatteryPack.CheckAndUseReserved(Success);
			}
			else
			{
				Heart.CheckAndUseReserved(Success);
			}

            IsStable = false;
			Success = false;
			IsFinished = false;
			IsStageClearProcessing = false;

			ResetTestTimeScale();
		}

		public override void Update()
		{
			// TileLight keeps updating while paused; everything after the pause check stops.
			EntitySystem.Update<TileLight>();

			if (IsPaused == true)
				return;

			EntitySystem.Update<Generator>();
			EntitySystem.Update<Portal>();
			EntitySystem.Update<Match>();
			EntitySystem.Update<Bomb>();
			EntitySystem.Update<Tile>();
			EntitySystem.Update<Background>();		
			EntitySystem.Update<Gimmick>();

			// A generator that can still spawn, a portal that is neither asleep nor ready, or any
			// bomb or match in existence each keep the board unstable.
			if(waitForIdle)
			{
				var isIdle = true;

				// 모든 대기 상태 검사
				foreach(var g in EntitySystem.Enumerable<Generator>())
				{
					if(g.IsSpawnable())
					{
						isIdle = false;
						break;
					}
				}

				foreach(var p in EntitySystem.Enumerable<Portal>())
				{
					if(!p.IsSleepOrReady())
					{
						isIdle = false;
						break;
					}
				}

				if(EntitySystem.IsExist<Bomb>())
				{
					isIdle = false;
				}

				if(EntitySystem.IsExist<Match>())
				{
					isIdle = false;
				}

				// Deployed tiles are scanned only when everything else is already idle; undeployed
				// tiles never block.
				if(isIdle)
				{
					foreach(var t in EntitySystem.Enumerable<Tile>())
					{
						if(!t.IsDeployed())
							continue;

						if(!t.IsKindOfIdleState())
						{
							isIdle = false;
							break;
						}
					}
				}

				// Clearing waitForIdle here means Stabled fires once per wait, until the next
				// WaitIdle.
				if(isIdle)
				{
					// 안정화됨
					IsStable = true;

					waitForIdle = false;

					// 안정화됨을 알림
					stabledMsg.Dispatch();
				}
			}
		}

		[Handler]
		private void Handler(Judge.Swapped msg)
		{
			WaitIdle();

			// A dev-mode swap uses no move, but it still reports the count and can finish the
			// stage if no moves remain.
			if(msg.IsDevMode)
				CheckActionCount();
			else
				ConsumeActionCount(1);
		}

		[Handler]
		private void Handler(Judge.Burst msg)
		{
			WaitIdle();

			ConsumeActionCount(1);
		}

		[Handler]
		private void Handler(Judge.CombineBomb msg)
		{
			WaitIdle();

			ConsumeActionCount(1);
		}

		[Handler]
		private void Handler(Judge.SwapFailed msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Judge.MoveFailed msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Tile.Deployed msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Tile.Swapped msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Tile.BeginDrop msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Judge.Shuffled msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Bomb.Spawned msg)
		{
			WaitIdle();
		}

		[Handler]
		private void Handler(Objective.Completed msg)
		{
			SoundModule.PlaySound("Match3GoalComplete", 1f, 0.5f);

			// The goal sound plays for every completion, but Finish runs only once all objectives
			// report complete.
			foreach(var o in EntitySystem.Enumerable<Objective>())
			{
				if(!o.IsCompleted)
					return;
			}

			Success = true;
			Finish();
		}

		[Handler]
		private void Handler(CollectableObjective.CompleteReserved msg)
		{
			// Collectable objectives count once reserved and the others only once completed; any
			// gap returns without dispatching.
			foreach (var o in EntitySystem.Enumerable<Objective>())
			{
				var colloectable = o as CollectableObjective;

				if(colloectable != null)
				{
					if (!colloectable.IsCompleteReserved)
						return;
				}
				else
				{
                    if (!o.IsCompleted)
					    return;
				}
			}

            new ClearReserved().Dispatch();
		}

		[Handler]
		private void Handler(Stage.DevForceFinish msg)
		{
			Success = msg.Success;

			Finish();
		}

		[Handler]
		private void Handler(StageFinishDirect.StageClearProcessing msg)
		{
			IsStageClearProcessing = true;
		}

		[Handler]
		private void Handler(ActionCountAddEnded msg)
		{
			// Resume happens only if moves remain after the additions: 20 used of 20, plus 5
			// added, leaves 5, so play continues.
			if (ActionCount < MaxActionCount)
			{
				Resume();
			}
		}

		[Handler]
		private bool Handler(StateQuery qry)
		{
			qry.IsStable = IsStable;

			return true;
		}

		public IEnumerator AddActionCount(int count)
		{
			yield return AddActionCountChore(count);
		}

		/// <summary>
		/// Consumption is capped at the remaining moves, so 19 of 20 used with a count of 3 adds
		/// only 1. The first counted move marks the battery or heart reserve for use, and OnCleanup
		/// settles it.
		/// </summary>
		public void ConsumeActionCount(int count = 1)
		{
			ActionCount += Mathf.Min(count, RemainActionCount);
			if (stageData.PlayInfo.IsNonstopStage())
			{
				if (BatteryPack.ReserveUse == false && 0 < ActionCount)
				{
					BatteryPack.ReserveUse = true;
					new NonstopEventDataManager.StageStarted().Dispatch();
				}
			}
			else
			{
				if (Heart.ReserveUse == false && 0 < ActionCount)
				{
					Heart.ReserveUse = true;

					if (stageData.PlayInfo.Group == "Main")
					{
						if (stageData.PlayInfo.StageNumber == 1)
						{
							toyModule.SendFunnel("Stage_01_Match");
						}
					}
				}
			}

			CheckActionCount();
		}

		public int GetDeployOrder()
		{
			// The pre-increment makes the first call return 1.
			return ++DeployedTileCount;
		}

		public void ForceFinish()
		{
			Finish();
		}

		/// <summary>
		/// The count is always dispatched first; reaching or passing the limit then calls Finish,
		/// which ignores repeat calls.
		/// </summary>
		private void CheckActionCount(bool updateDisplayOnly = false)
		{
			actionCountChangedMsg.ActionCount = ActionCount;
			actionCountChangedMsg.MaxActionCount = MaxActionCount;
			actionCountChangedMsg.UpdateDisplayOnly = updateDisplayOnly;
			actionCountChangedMsg.Dispatch();

			// 행동력을 다 소비함
			if (ActionCount >= MaxActionCount)
			{
				Finish();
			}
		}

		private void WaitIdle()
		{
			// Unstabled is sent only when leaving a stable state, so repeated calls while unstable
			// send nothing.
			if(IsStable)
			{
				// 불안정한 상태로 진입
				unstabledMsg.Dispatch();
			}

			IsStable = false;
			waitForIdle = true;
		}

		private void Finish()
		{
			// Later calls return here, so Finished is dispatched once until Resume clears the
			// flag; Success must be set beforehand for the result to be reported.
			if(IsFinished)
				return;

			IsFinished = true;

            var msg = new Finished();
            msg.StageNumber = stageData.PlayInfo.StageNumber;
            msg.IsCleared = Success;
			msg.Dispatch();
		}

		private void Resume()
		{
			if (!IsFinished)
				return;

			IsFinished = false;

			new Continue().Dispatch();
		}

		private void ApplyTestTimeScale()
		{
			// With Scouter active, the time scale is left alone; otherwise it changes only when
			// the multiplier differs from 1.
			if (Scouter.IsActive() == false)
			{
				if (MT.Model.StageOptions.PlaySpeedMultiply != 1.0f)
				{
					Time.timeScale = MT.Model.StageOptions.PlaySpeedMultiply;
				}
			}
		}

		private void ResetTestTimeScale()
		{
			if (Scouter.IsActive() == false)
			{
				Time.timeScale = MT.Model.StageOptions.PlaySpeedMultiply;
			}
		}

		private void AdjustActionCount()
		{
			var actionCount = stageData.MaxActionCount;

			// Main stages 5 to 14 get extra moves by try count: more than 5 tries adds 5, and 3 to
			// 5 tries add 3, so a base of 20 with 4 tries gives 23. An active Scouter replaces the
			// result with 999.
			if(stageData.PlayInfo.Kind == MT.Protocol.StageKind.Main)
			{
				if (4 < stageData.PlayInfo.StageNumber && stageData.PlayInfo.StageNumber < 15)
				{
					if (MT.Model.BasicStorage.LevelTryCount > 5)
					{
						actionCount += 5;
					}
					else if (MT.Model.BasicStorage.LevelTryCount > 2)
					{
						actionCount += 3;
					}
				}
			}

			MaxActionCount = Scouter.IsActive() ? 999 : actionCount;
		}

		private void UpdateLastStageStartTime()
		{
			// Only the day of year is compared; a different day zeroes the consecutive-failure
			// count before the new start time is saved.
			if (Model.BasicStorage.LastStageStartTime.DayOfYear != TimeModule.Now().DayOfYear)
			{
				Model.BasicStorage.ContinuousStageFailed = 0;
			}

			Model.BasicStorage.LastStageStartTime = TimeModule.Now();

			StorageModule.Save<Model.BasicStorage>();
		}

		private IEnumerator AddActionCountChore(int count)
		{
			// Each added move raises the limit, so the display-only check no longer reaches
			// Finish. It then plays feedback and waits 0.3 s of game time, so 5 moves take about
			// 1.5 s before ActionCountAddEnded is dispatched.
			for(var i = 0; i < count; ++i)
			{
				MaxActionCount++;
				CheckActionCount(true);

				SoundModule.PlaySound("moves_counter", 1f, 0f);
				HapticModule.TriggerHaptic(HapticType.StageDefault);
				
				yield return WaitFor.GameSeconds(0.3f);
			}

			yield return Exitable.Dispatch(new ActionCountAddEnded(), null);
		}
	}
}
