/*
 * Runs the end-of-stage sequence after a failure, a stuck board or a give-up as a small state
 * machine: Setup starts in GiveUp for a give-up and in Fail otherwise, Fail goes to CheckContinue
 * only for ScenarioType.Fail, and every path reaches CheckRetry or Ended. The scenario does not
 * resume or leave the stage itself. It dispatches Continued, Retried or Completed, and
 * StageFinishDirect handles them by adding turns, restarting the stage or exiting. The
 * Model.BasicStorage failure counters persist across attempts and are read here to decide when to
 * recommend a booster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Spawned by StageFinishDirect with its ScenarioType, and driven only through Update, which
    /// advances the FSM each frame.
    /// </summary>
    public class StageFailScenario : StageFinishScenario, IResettableEntity<StageFailScenario.ScenarioType>
    {
        public enum ScenarioType
        {
            /// <summary>
            /// The player ran out of actions; this is the only type that is offered a paid
            /// continue.
            /// </summary>
            Fail,
            GiveUp,
            /// <summary>
            /// Skips the continue offer and the booster recommendation, but otherwise follows the
            /// Fail path.
            /// </summary>
            Stuck,
        }

        public enum State
        {
            Fail,
            GiveUp,
            CheckContinue,
            CheckRetry,
            Ended,
        }

        /// <summary>
        /// Sent when a continue was paid for; the receiver adds Info.BonusAction turns, deploys the
        /// bonus bombs and unpauses the stage.
        /// </summary>
        public class Continued : MessageBase
        {
            public ContinueInfo Info;
        }

        /// <summary>
        /// Carries the booster choices from the prepare dialog into a restarted stage.
        /// </summary>
        public class Retried : MessageBase
        {
            public bool UseBooster1;
            public bool UseBooster2;
            public bool UseBooster3;
            public bool InfiniteBooster1;
            public bool InfiniteBooster2;
            public bool InfiniteBooster3;
        }

        /// <summary>
        /// Sent from Ended; the receiver leaves the stage.
        /// </summary>
        public class Completed : MessageBase
        {
        }

        [SceneObject("UIRoot/DialogCanvas")]
        UnityEngine.Canvas dialogCanvas;

        public ScenarioType Type { get; private set; }

        [Injection]
        SyncReportModule syncModule;

        [Injection]
        StageDirectorModule directorModule;

        [Injection]
        StagePlayDirect stagePlayDirect;

        [Injection]
        StageFinishDirect stageFinishDirect;

        [Injection]
        StageData stageData;

        [Injection]
        TurnCounter turnCounter;

        [Injection]
        Stage stage;

        const string STAGE_FAILED_SOUND = "StageFailed_Jingle";

        const string BUY5_TURN_SOUND = "BuyMoves";

        const string STAGE_FAILED_END_SOUND = "Match3Lose_Jingle";

        /// <summary>
        /// Continue tiers indexed by StageFinishDirect.ContinueCount, clamped to the last entry.
        /// Each tier adds 5 actions at a rising coin cost: the first continue costs 900, and the
        /// fifth and every later one costs 3300. Bonus boosters become bombs through
        /// StageFinishDirect.ToBombType, and Eraser has no bomb there, so the third tier deploys
        /// only one round bomb.
        /// </summary>
        private static readonly ContinueInfo[] CONTINUE_INFOS = new ContinueInfo[]
        {
            new ContinueInfo() { Cost = 900, BonusAction = 5, Kind = Protocol.PurchaseKind.MoreTurnLv1 },
            new ContinueInfo() { Cost = 1200, BonusAction = 5, Kind = Protocol.PurchaseKind.MoreTurnLv2, BonusBoosters = new BoosterType[] { BoosterType.LineBomb } },
            new ContinueInfo() { Cost = 2000, BonusAction = 5, Kind = Protocol.PurchaseKind.MoreTurnLv3, BonusBoosters = new BoosterType[] { BoosterType.RoundBomb, BoosterType.Eraser } },
            new ContinueInfo() { Cost = 2800, BonusAction = 5, Kind = Protocol.PurchaseKind.MoreTurnLv4, BonusBoosters = new BoosterType[] { BoosterType.RoundBomb, BoosterType.CubeBomb } },
            new ContinueInfo() { Cost = 3300, BonusAction = 5, Kind = Protocol.PurchaseKind.MoreTurnLv5, BonusBoosters = new BoosterType[] { BoosterType.LineBomb, BoosterType.RoundBomb, BoosterType.CubeBomb } },
        };

        Melvezo.FSM<State> fsm = new Melvezo.FSM<State>();

        public void Setup(ScenarioType scenarioType)
        {
            BeginSetup();

            Type = scenarioType;

            // Fail and Stuck both enter the Fail state, and Type later decides whether the
            // continue offer is skipped.
            this.fsm.Setup(this, scenarioType == ScenarioType.GiveUp ? State.GiveUp : State.Fail);

            EndSetup();
        }

        protected override void OnCleanup()
        {
            fsm.Cleanup(false);
        }

        public override void Update()
        {
            fsm.Update();
        }

        [FSM]
        IEnumerator Fail(Updating e)
        {
            // WaitForSeconds
            yield return WaitFor.GameSeconds(1.0f);

            SoundModule.StopBGM(0.0f);
            SoundModule.PlaySound(STAGE_FAILED_SOUND);
            StageDirectorModule.PlayVoice(UnityEngine.Random.value < 0.5f ? "DontGiveUp" : "ImSorry");
            new UICharacterEffect.Show()
            {
                ShowLeftForce = true,
                ShowRight = false,
                LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
                LeftAnimation = CharacterAnimation.AnimType.Suspicion,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                SortingOrder = dialogCanvas.sortingOrder + 1,
            }.Dispatch();

            // Stays paused through the dialogs; only the Continued handler in StageFinishDirect
            // sets it back to false.
            stage.IsPaused = true;

            // Stuck goes straight to CheckRetry, so the paid continue is never offered for a stuck
            // board.
            yield return Exit.SwitchTo(fsm, Type == ScenarioType.Fail ? State.CheckContinue : State.CheckRetry);
        }

        [FSM]
        IEnumerator GiveUp(Updating e)
        {
            StageInputModule.IsEnabled = false;

            // The accumulated count is reset only when a different stage is played. The continuous
            // count is always zeroed, so a give-up breaks the run that leads to a booster
            // recommendation.
            if (Model.BasicStorage.ContinuousPlayedStageId != stageData.PlayInfo.StageId)
            {
                Model.BasicStorage.ContinuousPlayedStageId = stageData.PlayInfo.StageId;
                Model.BasicStorage.AccumulatedStageFailed = 0;
            }
            Model.BasicStorage.ContinuousStageFailed = 0;

            // Lets pending board moves and collection animations finish before the retry dialog
            // appears.
            yield return WaitForStable();

            yield return WaitForCollecting();

            SoundModule.StopBGM(0.0f);

            yield return Exit.SwitchTo(fsm, State.CheckRetry);
        }

        [FSM]
        IEnumerator CheckContinue(Updating e)
        {
            ObjectiveSummary summary = SummarizeObjective();
            // The price depends on how many continues were already bought in this attempt; for
            // example, ContinueCount 2 selects the 2000-coin tier.
            ContinueInfo continueInfo = CONTINUE_INFOS[Mathf.Min(stageFinishDirect.ContinueCount, CONTINUE_INFOS.Length - 1)];

            // 존재하지 않는 레벨에 도달한 경우 기본 정보와 동일한 Continue 정보를 보여준다.
            StageContinueDialog continueDialog = StageContinueDialog.Show(continueInfo.Cost, summary, continueInfo.BonusBoosters, stageData.PlayInfo, MT.DialogOptions.AutoClose | MT.DialogOptions.CancelWhenTouchOutside);
            yield return MT.DialogEx.WaitForClose(continueDialog);

            if (continueDialog.IsConfirmed)
            {
                // Only makes the purchase request when the local coin balance covers the cost;
                // otherwise the coin shop is shown.
                if (continueInfo.Cost <= SyncResources.Coin)
                {
                    var purchaseResult = PurchaseHelper.WaitForPurchaseReturn(continueInfo.Kind);
                    yield return purchaseResult;

                    // On a failed purchase the state is re-entered on a deferred call and this
                    // coroutine ends, so the continue dialog is shown again.
                    if (!purchaseResult.Value)
                    {
                        DPCModule.Reserve(0.0f, () =>
                        {
                            fsm.SwitchTo(State.CheckContinue, true);
                        });

                        yield break;
                    }

                    SoundModule.PlaySound(BUY5_TURN_SOUND);

                    // Turns voice back on, since StageFinishDirect muted it when the finish began.
                    directorModule.VoiceMute = false;
                    new UICharacterEffect.Hide().Dispatch();
                    yield return WaitFor.GameSeconds(0.5f);

                    // Brings back the music that StopBGM cut in the Fail state, choosing the
                    // intense track if it was playing.
                    if (stagePlayDirect.IsPlayIntenseBGM)
                    {
                        SoundModule.PlayBGM("StageBgm_Intense");
                    }
                    else
                    {
                        SoundModule.PlayBGM(stageData.PlayInfo.GetStageBGMName());
                    }
                }
                else
                {
                    yield return DialogSequence.PurchaseCoin(true, MT.Model.I18N.GetText("dialog_noCoin"), MT.DialogOptions.AutoClose);

                    // After the coin shop the continue offer is shown again through a deferred
                    // re-entry, so a player who just bought coins can accept it.
                    DPCModule.Reserve(0.0f, () =>
                    {
                        fsm.SwitchTo(State.CheckContinue, true);
                    });

                    yield break;
                }

                yield return Exitable.Dispatch(new Continued() { Info = continueInfo }, null);
            }
            else
            {
                // Declining the continue falls through to the retry offer.
                yield return Exit.SwitchTo(fsm, State.CheckRetry);
            }
        }

        [FSM]
        void CheckRetry(BeginState e)
        {
            // True only for a give-up; Fail and Stuck are both reported as FinishType.Fail.
            bool isFailed = Type == ScenarioType.GiveUp;

            new StageFinishDirect.StageTotallyFinished
            {
                StageGroup = stageData.PlayInfo.Group,
                StageNumber = stageData.PlayInfo.StageNumber,
                FinishType = isFailed ? FinishType.Giveup : FinishType.Fail,
            }.Dispatch();

            // Nonstop stages settle the reserved battery pack and notify the nonstop event data;
            // other stages settle the reserved heart.
            if (stageData.PlayInfo.IsNonstopStage())
            {
                MT.BatteryPack.CheckAndUseReserved(stage.Success);

                new NonstopEventDataManager.StageFinished()
                {
                    Success = stage.Success
                }.Dispatch();
            }
            else
            {
                MT.Heart.CheckAndUseReserved(stage.Success);
            }

            // The finish is reported to the server only when directorModule says boosters were
            // consumed.
            if (directorModule.IsBoostersConsumed)
            {
                syncModule.FinishStage(
                    stageData,
                    false,
                    isFailed,
                    CalculateTotalProgress(),
                    turnCounter.CurrentTurn,
                    stage.RemainActionCount,
                    stageFinishDirect.ContinueCount,
                    0,
                    MT.Heart.CurrentState);
            }
        }

        [FSM]
        IEnumerator CheckRetry(Updating e)
        {
            // Retry Check

            var playInfo = stageData.PlayInfo;
            var isHeartEnough = Heart.CanUse(1);
            // Leaves for Ended without a retry dialog when hearts are short or the stage cannot be
            // retried. BuyAtTown is set only for the heart shortage on a non-nonstop stage.
            var mustBuyHeart = !isHeartEnough || !playInfo.IsRetriableStage();

            if (mustBuyHeart)
            {
                Heart.BuyAtTown = !isHeartEnough && !playInfo.IsNonstopStage();

                yield return Exit.SwitchTo(fsm, State.Ended);

                yield break;
            }

            new UICharacterEffect.Animation()
            {
                LeftCharacter = CharacterAnimation.AnimType.Sad,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
            }.Dispatch();

            // Both counters count retry offers. The continuous one drives the booster
            // recommendation, and the accumulated one feeds CheckAndReserveInteraction in
            // StageFinishDirect.
            Model.BasicStorage.ContinuousStageFailed++;
            Model.BasicStorage.AccumulatedStageFailed++;

            // 실패 횟수가 4 이상, 첫 스테이지 도전 단계가 아닌 경우에 추천한다.
            Melvezo.Fixed3<bool> recommend = new Melvezo.Fixed3<bool>();
            // Recommends after 4 straight failures, except on Main stages 1 to 13. Resetting the
            // counter means the next recommendation needs another 4 failures.
            if (Type != ScenarioType.Stuck && 4 <= Model.BasicStorage.ContinuousStageFailed &&
                (playInfo.Group != "Main" || 13 < playInfo.StageNumber))
            {
                Model.BasicStorage.ContinuousStageFailed = 0;

                // Sets how many booster slots may be recommended. For example, Main stage 21 gives
                // 2, so slot 0 or 1 is picked, while Main stages 14 to 19 give only slot 0, and
                // non-Main stages or Main stages above 22 give 3.
                int boosterCount = 
                    playInfo.Group != "Main" || 22 < playInfo.StageNumber ? 3 :
                    19 < playInfo.StageNumber ? 2 : 1;

                int recommendedIndex = UnityEngine.Random.Range(0, boosterCount);
                var availableIndexes = new List<int>();

                for (int i = 0; i < boosterCount; ++i)
                {
                    if (0 < SyncResources.BoosterIndexToCount(i))
                    {
                        availableIndexes.Add(i);
                    }
                }

                // Prefers a random slot the player already owns; if none is owned, the random pick
                // from above is kept.
                if (0 < availableIndexes.Count)
                {
                    Dest.Math.Util.Shuffle(availableIndexes);
                    recommendedIndex = availableIndexes[0];
                }

                // WaitForClose
                var boosterRecommendDialog = BoosterRecommendDialog.Show(recommendedIndex, MT.DialogOptions.AutoCloseChildDialog);
                yield return MT.DialogEx.WaitForClose(boosterRecommendDialog);

                if (boosterRecommendDialog.IsConfirmed)
                {
                    // Only a confirmed recommendation pre-selects that booster in the prepare
                    // dialog below.
                    recommend[recommendedIndex] = true;
                }
            }

            new UICharacterEffect.Hide { Instant = true }.Dispatch();

            // Show dialog.
            string stageTitle = playInfo.GetStageTitle();

            SoundModule.PlaySound(STAGE_FAILED_END_SOUND);

            StageDirectorModule.PlayVoice(UnityEngine.Random.value < 0.5f ? "TryAgain" : "Sigh");

            ObjectiveSummary summary = SummarizeObjective();
            var prepareDialog = StagePrepareDialog.Show(
                stageTitle,
                true,
                summary.Results[0].Info,
                summary.Results[1].Info,
                recommend[0],
                recommend[1],
                recommend[2],
                playInfo,
                MT.DialogOptions.AutoClose | MT.DialogOptions.CancelWhenTouchOutside);
            // !Show dialog.

            yield return MT.DialogEx.WaitForClose(prepareDialog);

            if (prepareDialog.IsConfirmed)
            {
                // Retry restarts the stage with the chosen boosters through
                // StageFinishDirect.CallStart; cancelling leads to Ended and then exit.
                yield return Exitable.Dispatch(new Retried()
                {
                    UseBooster1 = prepareDialog.UseBooster1,
                    UseBooster2 = prepareDialog.UseBooster2,
                    UseBooster3 = prepareDialog.UseBooster3,
                    InfiniteBooster1 = prepareDialog.InfiniteBooster1,
                    InfiniteBooster2 = prepareDialog.InfiniteBooster2,
                    InfiniteBooster3 = prepareDialog.InfiniteBooster3
                }, null);
            }
            else
            {
                yield return Exit.SwitchTo(fsm, State.Ended);
            }
        }

        [FSM]
        IEnumerator Ended(Updating e)
        {
            yield return Exitable.Dispatch(new Completed(), null);
        }

        /// <summary>
        /// Returns without waiting when the stage is already stable; otherwise it waits for the
        /// Stage.Stabled message.
        /// </summary>
        IEnumerator WaitForStable()
        {
            // WaitForStable
            if (!stage.IsStable)
            {
                yield return WaitFor.Message<Stage.Stabled>();
            }
        }

        /// <summary>
        /// Checks collectable objectives one after another and polls each every 0.2 game seconds
        /// until it stops collecting.
        /// </summary>
        IEnumerator WaitForCollecting()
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
        /// Summarizes only the first two objectives, by container position. A missing objective
        /// leaves that result slot as ObjectiveSummary created it.
        /// </summary>
        ObjectiveSummary SummarizeObjective()
        {
            ObjectContainer<Objective> container = EntitySystem.GetContainer<Objective>();

            ObjectiveSummary summary = new ObjectiveSummary();

            Objective objective = container.ElementAtOrDefault(0);
            if (objective != null)
            {
                summary.Results[0] = objective.Result;
            }

            objective = container.ElementAtOrDefault(1);
            if (objective != null)
            {
                summary.Results[1] = objective.Result;
            }

            return summary;
        }

        /// <summary>
        /// Averages GetPieceProgress over all objectives; for example, progress values 0.5 and 1.0
        /// report 0.75.
        /// </summary>
        float CalculateTotalProgress()
        {
            float cumulativeProgress = 0;
            int count = 0;
            foreach (Objective objective in EntitySystem.Enumerable<Objective>())
            {
                count++;
                cumulativeProgress += objective.GetPieceProgress();
            }
            return (cumulativeProgress / count);
        }
    }

    /// <summary>
    /// One continue tier: its coin Cost, the actions it adds, the purchase kind sent to the server,
    /// and the boosters turned into bombs on the board.
    /// </summary>
    public class ContinueInfo
    {
        public int Cost;
        public int BonusAction;
        public Protocol.PurchaseKind Kind;
        public BoosterType[] BonusBoosters;
    }
}
