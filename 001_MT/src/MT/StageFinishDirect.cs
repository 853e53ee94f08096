/*
 * Starts and ends the stage's finish handling. When a finished stage is reported, it spawns a
 * success or fail scenario and answers the StageFinish flow request. It then turns the scenario's
 * result messages into a continue (extra turns and bonus bombs), a restart with boosters, or an
 * exit to town. The scenario field guards against starting two finish sequences at once, and it is
 * cleaned up before a continue or retry so that a later finish can spawn a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class StageFinishDirect : ResettableEntity, IBombSpawnable
    {
        public class DirectFinishCall : MessageBase 
        {
            public bool FailedByStuck;
        }

        public class StageClearProcessing : MessageBase { }

        public class StageTotallyFinished : MessageBase
        {
            public string StageGroup;
            public int StageNumber;
            public FinishType FinishType;
        }

        public class StageContinued : MessageBase { }

        public class StageFailed : MessageBase { }

        public class RemainTurnUseStepFinished : MessageBase
        {
        }

        /// <summary>
        /// Number of continues bought in this attempt; StageFailScenario uses it to choose the
        /// continue price tier.
        /// </summary>
        public int ContinueCount { get; protected set; }

        [Injection]
        private Stage stage;

        [Injection]
        private Grid grid;

        [Injection]
        private StageData stageData;
        
        [Injection]
        private StageDirectorModule directorModule;

        private StageFinishScenario scenario;

        private bool isItemUsed = false;

        private const string BOMB_CREATE_SOUND = "BonusCreate";

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            // Cleanup releases any running scenario and resets the continue count, so a new
            // attempt starts at the cheapest tier.
            Smart.Cleanup(ref scenario);

            ContinueCount = 0;

            isItemUsed = false;
        }

        public override void Update()
        {
            // Ticks the spawned finish scenario, which in turn advances its FSM.
            EntitySystem.Update<StageFinishScenario>();
        }

        [Handler]
        IEnumerator DirectFinish(DirectFinishCall msg)
        {
            // 종료처리 Scenario 가 이미 시작되었으면 중복해서 시작하지 않는다
            if (scenario != null && scenario.IsInitialized)
            {
                yield break;
            }

            // Switching to another stage restarts every failure counter that StageFailScenario and
            // CheckAndReserveInteraction use.
            if (Model.BasicStorage.ContinuousPlayedStageId != stageData.PlayInfo.StageId)
            {
                Model.BasicStorage.ContinuousPlayedStageId = stageData.PlayInfo.StageId;
                Model.BasicStorage.ContinuousStageFailed = 0;
                Model.BasicStorage.AccumulatedStageFailed = 0;
            }

            directorModule.VoiceMute = true;
            
            // While the Scouter test runner is active, no scenario is spawned; the runner moves to
            // its next test with the stage's action count.
            if (Scouter.IsActive())
            {
                SoundModule.StopBGM(0.0f);

                Scouter scouter = GameSystem.FindModule<Scouter>();
                if (scouter != null)
                {
                    scouter.NextTest(stage.ActionCount);
                }

                yield break;
            }

            yield return WaitForCollecting();

            // NOTE: ReserveRefer StageSuccessScenario, StageFailScenario 를 실행한다.
            if (stage.Success && !msg.FailedByStuck)
            {
                scenario = EntityPool<StageSuccessScenario>.Spawn();
            }
            else
            {
                scenario = EntityPool<StageFailScenario>.Spawn(msg.FailedByStuck ? StageFailScenario.ScenarioType.Stuck : StageFailScenario.ScenarioType.Fail);
            }
        }

        [Handler]
        void Handler(StageMenuCanvasController.GiveUpStage msg)
        {
            // 종료처리 Scenario 가 이미 시작되었으면 중복해서 시작하지 않는다
            if (scenario != null && scenario.IsInitialized)
            {
                return;
            }

            scenario = EntityPool<StageFailScenario>.Spawn(StageFailScenario.ScenarioType.GiveUp);
        }

        [RequestHandler(FlowControl.Step.StageFinish)]
        IEnumerator Handler(FlowControl.FlowControlRequest req)
        {
            // WaitForFinish
            if (!stage.IsFinished)
            {
                yield return Exit.Reply(req);
            }

            // Input stays disabled for the whole finish sequence.
            StageInputModule.IsEnabled = false;

            // DirectFinish
            yield return Exitable.Dispatch(new DirectFinishCall(), null);

            if (stage.Success)
            {
                req.Control = FlowControl.Control.Stop;
                yield return Exit.Reply(req);
            }

            // WaitForContinue
            yield return WaitFor.Message<StageContinued>();

            StageInputModule.IsEnabled = true;

            yield return Exit.Reply(req);
        }

        // NOTE: ReserveRefer StageSuccessScenario 로 실행된 ExitCall 처리
        [Handler]
        void Handler(StageSuccessScenario.Completed msg)
        {
            CallExit();
        }

        // NOTE: ReserveRefer StageFailScenario 로 실행된 Continued 처리
        [Handler]
        IEnumerator Handler(StageFailScenario.Continued msg)
        {
            // The scenario is released first, so the duplicate guard in DirectFinish lets the next
            // finish spawn a new one.
            Smart.Cleanup(ref scenario);

            // Counted before the next failure reads it, so each continue moves to the next price
            // tier.
            ContinueCount++;

            // AddActionCount
            yield return stage.AddActionCount(msg.Info.BonusAction);
            
            // DeployBombs
            if (msg.Info.BonusBoosters != null && 0 < msg.Info.BonusBoosters.Length)
            {
                // Bombs are placed only after the extra turns are added.
                yield return DeployBombs(GetBombs(msg.Info.BonusBoosters));
            }

            stage.IsPaused = false;

            // Releases the flow request waiting for StageContinued in the StageFinish handler.
            new StageContinued().Dispatch();
        }

        // NOTE: ReserveRefer StageFailScenario 로 실행된 Retried 처리
        [Handler]
        void Handler(StageFailScenario.Retried msg)
        {
            Smart.Cleanup(ref scenario);
            
            CallStart(
                msg.UseBooster1,
                msg.UseBooster2,
                msg.UseBooster3,
                msg.InfiniteBooster1,
                msg.InfiniteBooster2,
                msg.InfiniteBooster3);
            
        }

        // NOTE: ReserveRefer StageFailScenario 로 실행된 ExitCall 처리
        [Handler]
        void Handler(StageFailScenario.Completed msg)
        {
            CallExit();
        }

        [Handler]
        void Handler(ItemModule.UseFinished msg)
        {
            isItemUsed = true;
        }

        /// <summary>
        /// Records any town interaction earned by this result before asking the app to leave; force
        /// makes it return to the title.
        /// </summary>
        public void CallExit(bool force  = false)
        {
            CheckAndReserveInteraction();
            
            new AppStateModule.ExitCall()
            {
              ForceToReturnTitle = force,
            }.Dispatch();
        }

        private void CallStart(bool use1, bool use2, bool use3, bool infinite1, bool infinite2, bool infinite3)
        {
            // Works on a copy, so the booster flags do not change the running stage's PlayInfo.
            var playInfo = stageData.PlayInfo.Copy();
            playInfo.UseBooster1 = use1;
            playInfo.UseBooster2 = use2;
            playInfo.UseBooster3 = use3;
            playInfo.InfiniteBooster1 = infinite1;
            playInfo.InfiniteBooster2 = infinite2;
            playInfo.InfiniteBooster3 = infinite3;

            new AppStateModule.StartStageCall()
            {
                // SkipPrepareDialog is set because the fail scenario already showed the prepare
                // dialog for this choice.
                PlayInfo = playInfo,
                SkipPrepareDialog = true
            }.Dispatch();
        }

        private IEnumerator DeployBombs(List<BombType> bombs)
        {
            // Returns at once when there are no bombs or no color tiles.
            if (bombs == null || bombs.Count == 0) yield break;

            if (!EntitySystem.IsExist<ColorTile>()) yield break;

            List<PointI> targetCells = new List<PointI>();
            // Candidate cells are active color tiles that are not locked.
            foreach (ColorTile tile in EntitySystem.Enumerable<ColorTile>())
            {
                if (!tile.IsActive() || this.grid.IsLocked(tile.Cell, stage)) continue;

                targetCells.Add(tile.Cell);
            }

            Dest.Math.Util.Shuffle(targetCells);

            // If there are more bombs than free cells, the extra bombs are dropped; for example, 3
            // bombs and 2 candidate cells place 2.
            int deployBombCount = Mathf.Min(bombs.Count, targetCells.Count);

            for (int i = 0; i < deployBombCount; ++i)
            {
                PointI cell = targetCells[i];

                Tile tile = grid.GetTile(cell, false);
                // Locks the cell so nothing else uses it between destroying the tile and deploying
                // the bomb.
                grid.Lock(cell, stage);
                tile.Destroy(stage, DestroyType.Self, Tile.DestroyAnimation.Fade);

                // Tile.Destroyed messages for other tiles are ignored; the wait ends when this
                // tile's message arrives or the tile is no longer active.
                while (tile.IsActive())
                {
                    var wait = WaitFor.Message<Tile.Destroyed>();
                    yield return wait;
                    if (wait.Message.Tile == tile) break;
                }

                var bomb = BombTile.Spawn(bombs[i]);

                SoundModule.PlaySound(BOMB_CREATE_SOUND);
                HapticModule.TriggerHaptic(HapticType.DeployBomb);

                bomb.Deploy(cell);
                FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(cell), 0.5f, "2DRoot");

                // Releases the lock taken before the tile was destroyed.
                grid.Unlock(cell, stage);
            }
        }
        
        private IEnumerator WaitForCollecting()
        {
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                if (objective is CollectableObjective collectableObjective)
                {
                    while (collectableObjective.IsCollecting())
                    {
                        yield return WaitFor.GameSeconds(0.2f);
                    }
                }
            }
        }

        /// <summary>
        /// LineBomb becomes a horizontal or vertical bomb by coin toss. Any booster not listed,
        /// such as Eraser, maps to None, and GetBombs drops it.
        /// </summary>
        private BombType ToBombType(BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.LineBomb:
                    return RandomEx.CoinToss() ? BombType.Horizontal : BombType.Vertical;

                case BoosterType.RoundBomb:
                    return BombType.Round;

                case BoosterType.CubeBomb:
                    return BombType.Cube;
            }

            return BombType.None;
        }

        private List<BombType> GetBombs(BoosterType[] boosters)
        {
            List<BombType> bombs = new List<BombType>();

            foreach (BoosterType booster in boosters)
            {
                BombType bomb = ToBombType(booster);
                if (bomb != BombType.None)
                {
                    bombs.Add(bomb);
                }
            }

            return bombs;
        }

        /// <summary>
        /// On success, sets the hard-clear event after 5 or more accumulated failures and then
        /// clears the count. On failure, sets the fail event only when the accumulated count is a
        /// multiple of 5, including 0, and no hearts are left; for example, 10 failures with zero
        /// hearts qualifies.
        /// </summary>
        private void CheckAndReserveInteraction()
        {
            if (stage.Success)
            {
                if (Model.BasicStorage.AccumulatedStageFailed >= 5)
                {
                    TownInteraction.ReservedInteraction = "event_level_clear_hard";
                }
                else
                {
                    TownInteraction.ReservedInteraction = null;
                }
                Model.BasicStorage.AccumulatedStageFailed = 0;
            }
            else
            {
                if (Model.BasicStorage.AccumulatedStageFailed % 5 == 0 && Heart.CurrentState.Count == 0)
                {
                    TownInteraction.ReservedInteraction = "event_level_clear_fail";
                }
                else
                {
                    TownInteraction.ReservedInteraction = null;
                }
            }
        }
    }
}
