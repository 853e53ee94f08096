/*
 * Runs the end-of-stage result screen as a state machine that moves through the State values in
 * order. NextStep starts the moneybox fade-in, which shows the gold and event ticket rewards. A
 * second NextStep opens the result summary with the big star, the goodjob banner, an optional
 * double-bonus ad button and a tap prompt. A tap during ResultSummary starts HideResultSummary,
 * which flies the star, coins and tickets into the player status bar, then runs the piggy bank and
 * tailoring-class follow-ups before shrinking the contents and dispatching Ended. Set supplies the
 * gold amount that CoinSendChore later counts down, and the flags isWaitForSkip, isWaitForContinue
 * and ShowDoubleBounsReward connect the click handlers to the running coroutines; Update must be
 * called every frame to advance the machine.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using MT.Common;
using UnityEngine;
using UnityEngine.UI;
using static MT.TownUtility;

namespace MT
{
    /// <summary>
    /// The two generic arguments match OnSetup's parameters: whether a star is awarded, and the
    /// event ticket count to which this stage's ticketValue is added when the ticket animation
    /// ends.
    /// </summary>
    public class StageResultCanvas : ResettableEntity<bool, int>
    {
        /// <summary>
        /// MoneyboxDisplaying and ResultSummaryDisplaying are dispatched when their waiting states
        /// begin, and ResultSummaryHiding as the first step of HideResultSummary.
        /// </summary>
        public class MoneyboxDisplaying : MessageBase { }
        public class ResultSummaryDisplaying : MessageBase { }
        public class ResultSummaryHiding : MessageBase { }
        /// <summary>
        /// Ended is dispatched through Exitable as the last step of HideResultSummary; Skipped is
        /// dispatched from the tap handler while a skip prompt is pending.
        /// </summary>
        public class Ended : MessageBase { }
        public class Skipped : MessageBase { }

        /// <summary>
        /// Show and Hide states run coroutines that switch to the next state themselves. Moneybox
        /// waits for NextStep and ResultSummary waits for a tap, and HideResultSummary returns the
        /// machine to Nothing.
        /// </summary>
        enum State
        {
            Nothing,
            ShowMoneybox,
            Moneybox,
            ShowResultSummary,
            ResultSummary,
            HideResultSummary,
        }

        /// <summary>
        /// canvasTr is stretched over its whole parent in OnSetup; bgTr holds the dimming
        /// background that only ShowResultSummary turns on.
        /// </summary>
        [PrefabPool("UI/StageResultCanvas", "UIRoot/StageCanvas")]
        RectTransform canvasTr;
        [PrefabPool("UI/StageResultCanvasBG", "UIRoot/StageCanvas")]
        RectTransform bgTr;
        [Injection]
        Frame frame;
        [PrefabPool("UI/StageResultCanvas", ChildPath="SkipText")]
        Text skipText;

        // Moneybox
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/Frame")]
        RectTransform moneyboxTr;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/Frame")]
        CanvasGroup moneyboxFrameGroup;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/GoldIcon")]
        RectTransform moneyboxGoldIcon;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/GoldValueText")]
        Text moneyboxGoldValueText;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/TicketIcon")]
        RectTransform moneyboxTicketIcon;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/TicketValueText")]
        Text moneyboxTicketValueText;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/ButtonHolder")]
        RectTransform adButtonTr;
        /// <summary>
        /// The four AnimHint transforms are read only for their anchored positions and scales,
        /// which ShowMoneybox, ShowAdButton and HideAdButton use as the start and end points of the
        /// moneybox and ad button motion.
        /// </summary>
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/AnimHint/FrameOrigin")]
        RectTransform frameOriginHint;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/AnimHint/FrameWithAdButton")]
        RectTransform frameWithAdButtonHint;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/AnimHint/AdButtonIn")]
        RectTransform adButtonInHint;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "Moneybox/AnimHint/AdButtonOut")]
        RectTransform adButtonOutHint;

        // Result
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary")]
        RectTransform resultSummaryTr;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary/Contents")]
        RectTransform resultSumamryContnetsTr;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary/Contents/Star")]
        RectTransform bigStarTr;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary/Contents/Star/Left")]
        Image starLeft;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary/Contents/Star/Left")]
        Image starRight;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "ResultSummary/Contents/TapMessageText")]
        Text tapMessageText;
        [PrefabPool("UI/StageResultCanvas", ChildPath = "goodjob")]
        RectTransform goodjob;
        [PrefabPool("UI/StageResultCanvasBG", ChildPath = "BG")]
        Image resultSummaryBackground;

        // Star Event
        [PrefabPool("UI/clearMiniStar", "UIRoot/PlayerStatusCanvas")]
        RectTransform miniStar;
        [PrefabPool("UI/clearMiniStar", ChildPath = "Image")]
        Image miniStarImage;
        [SceneObject("UIRoot/Camera")]
        Camera cameraUI;
        [SceneObject("2DRoot/Camera")]
        Camera camera2D;
        [SceneObject("StageEffectCanvas")]
        Canvas stageEffectCanvas;
        /// <summary>
        /// Spawned in ShowResultSummary only when RewardStar is set; StarEvent despawns it and
        /// clears it, and OnCleanup despawns it if it is still present.
        /// </summary>
        FXPlayer starLight;

        [Injection]
        PlayerStatus playerStatus;
        [Injection]
        StarStatus starStatus;
        [Injection]
        CoinStatus coinStatus;
        [Injection]
        EventTicketStatus eventTicketStatus;
        [Injection]
        PiggyBankModule piggyBankModule;
        [Injection]
        AdModule adModule;
        [Injection]
        TailorClassEventModule tailorClassEventModule;
        [Injection]
        StageData stageData;

        /// <summary>
        /// goldValue comes only from Set and is drained by CoinSendChore; ticketValue is computed
        /// once in OnSetup.
        /// </summary>
        int goldValue;
        int ticketValue;

        /// <summary>
        /// COIN_FLYING_TIME is the flight time of one coin, the tap text fade time and a pause
        /// length; COIN_EVENT_RUNNING_TIME is the length of the coin countdown and the upper bound
        /// of the random firework interval.
        /// </summary>
        const float COIN_FLYING_TIME = 0.30f;
        const float COIN_EVENT_RUNNING_TIME = 1.50f;

        Melvezo.FSM<State> fsm = new Melvezo.FSM<State>();

        bool RewardStar { get; set; }
        /// <summary>
        /// Base for the ticket counter shown after the ticket flight: the display is set to
        /// lastEventTicketCount + ticketValue.
        /// </summary>
        int lastEventTicketCount;

        /// <summary>
        /// One Skipped instance is kept and dispatched again on each skip tap.
        /// </summary>
        Skipped skippedMsg = new Skipped();
        /// <summary>
        /// Set by ShowSkip and cleared by a tap or when ShowResultSummary begins; SkipChore keeps
        /// the skip text on screen while this stays true.
        /// </summary>
        bool isWaitForSkip;
        /// <summary>
        /// Set after the tailoring reward is shown; HideResultSummary loops until the tap handler
        /// clears it.
        /// </summary>
        bool isWaitForContinue;
        /// <summary>
        /// Becomes true when the ad button is tapped; if it is still false when the summary hides
        /// with the ad button up, the ad unit's watch time is updated instead.
        /// </summary>
        bool isAdWatched;
        /// <summary>
        /// Read from ad availability once in OnSetup and cleared when the ad button is tapped, so
        /// HideResultSummary then skips its ad button steps.
        /// </summary>
        bool ShowDoubleBounsReward { get; set; }

        [Managed]
        Chore skipChore;

        /// <summary>
        /// Exists only when the tailoring-class event is in progress at setup; null otherwise, and
        /// every use checks for null.
        /// </summary>
        TailoringClassProgress tailorEventScript;

        protected override bool OnSetup(bool rewardStar, int lastEventTicketCount_)
        {
            // Registers this entity with canvasTr's dispatcher node so the filtered handlers below
            // receive its input; OnCleanup unregisters it.
            DispatcherNodeComponent.Register(canvasTr, this);
            canvasTr.SetActive(true);
            // Zero-to-one anchors with zero size delta and position make the canvas fill its
            // parent exactly.
            canvasTr.anchorMin = new Vector2(0.0f, 0.0f);
            canvasTr.anchorMax = new Vector2(1.0f, 1.0f);
            canvasTr.sizeDelta = Vector2.zero;
            canvasTr.anchoredPosition = Vector2.zero;
            // Every section starts hidden so each phase turns on only the parts it animates.
            moneyboxTr.SetActive(false);
            adButtonTr.SetActive(false);
            resultSummaryTr.SetActive(false);
            bgTr.SetActive(false);
            bigStarTr.SetActive(false);
            miniStar.SetActive(false);
            skipText.SetActive(false);
            goodjob.SetActive(false);

            RewardStar = rewardStar;
            // Ad availability is checked only here; later changes in availability do not affect
            // this screen.
            ShowDoubleBounsReward = adModule.IsAvailable(AdKind.DoubleBonusReward);
            isAdWatched = false;
            isWaitForSkip = false;

            if (tailorClassEventModule.IsEventProceed)
            {
                GameObject clone = PrefabPool.Spawn("UI/TailoringClassProgress", "UIRoot/DialogCanvas");
                tailorEventScript = clone.GetComponent<TailoringClassProgress>();
                // Passes one less than TailorClassWinCount; AddCount is called on the same script
                // later in HideResultSummary.
                tailorEventScript.Setup(tailorClassEventModule.TailorClassWinCount - 1, SyncResources.StageNumber);
                tailorEventScript.EnableTorsoAnimation(false);
            }

            lastEventTicketCount = lastEventTicketCount_;
            // Example: a difficult stage in group "Main" gives 4 tickets, any other "Main" stage
            // 2, and every other group 0.
            ticketValue = (stageData.PlayInfo.Group == "Main") ? (stageData.PlayInfo.IsDifficultStage() ? 4 : 2) : 0;
            TextExForLocalize.SetText(moneyboxTicketValueText, ticketValue.ToString());

            // The frame is 350 wide with the ticket icon and text showing and 250 wide when
            // ticketValue is 0 and they are hidden.
            moneyboxTr.sizeDelta = new Vector2((0 < ticketValue) ? 350.0f : 250.0f, 100.0f);
            moneyboxTicketIcon.SetActive(0 < ticketValue);
            moneyboxTicketValueText.SetActive(0 < ticketValue);

            // The machine starts in Nothing and does nothing until NextStep is called.
            fsm.Setup(this, State.Nothing);
            return true;
        }

        /// <summary>
        /// Stops the state machine and unregisters first, then puts the star, coin and ticket
        /// counters back into track mode, since the coroutines may have left them fixed at explicit
        /// values if cleanup interrupts them.
        /// </summary>
        protected override void OnCleanup()
        {
            fsm.Cleanup(false);
            DispatcherNodeComponent.Unregister(canvasTr, this);

            starStatus.SetTrackMode(true, 0);
            coinStatus.SetTrackMode(true, 0);
            eventTicketStatus.SetTrackMode(true, 0);

            if (starLight != null)
            {
                starLight.Despawn(0.0f);
                starLight = null;
            }

            if (tailorEventScript != null)
            {
                tailorEventScript.Clear();
                PrefabPool.Despawn(tailorEventScript.gameObject);
                tailorEventScript = null;
            }
        }

        /// <summary>
        /// The state machine advances only through this call.
        /// </summary>
        public override void Update()
        {
            fsm.Update();
        }

        /// <summary>
        /// Resets the moneybox to its origin layout with the ad button at its out position, then
        /// fades the frame in over 0.5 seconds after a 0.5 second delay while the character success
        /// animation is dispatched at the same delay.
        /// </summary>
        [FSM]
        IEnumerator ShowMoneybox(Updating e)
        {
            moneyboxTr.SetActive(true);
            moneyboxFrameGroup.alpha = 0.0f;
            adButtonTr.SetActive(false);
            moneyboxTr.anchoredPosition = frameOriginHint.anchoredPosition;
            adButtonTr.anchoredPosition = adButtonOutHint.anchoredPosition;
            adButtonTr.localScale = adButtonOutHint.localScale;

            new UICharacterEffect.Animation()
            {
                LeftCharacter = CharacterAnimation.AnimType.Success,
                RightCharacter = CharacterAnimation.AnimType.Success,
            }.DelayedDispatch(0.5f);

            // Because the tween is awaited, the switch to Moneybox happens about one second after
            // entering this state.
            yield return TweenAnimation.Play(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.BackOut,
                CanvasGroup = moneyboxFrameGroup,
                AlphaFrom = 0.0f,
                AlphaTo = 1.0f,
                Duration = 0.5f,
                Delay = 0.5f,
            });

            fsm.SwitchTo(State.Moneybox);
        }

        [FSM]
        void Moneybox(BeginState e)
        {
            new MoneyboxDisplaying().Dispatch();
        }

        /// <summary>
        /// Dims the background, then reveals the summary contents, the star and the banner. If the
        /// ad offer is on it slides in the ad button, and it fades in the tap prompt before
        /// switching to ResultSummary.
        /// </summary>
        [FSM]
        IEnumerator ShowResultSummary(Updating e)
        {
            resultSummaryTr.SetActive(true);
            bgTr.SetActive(true);
            resultSumamryContnetsTr.SetActive(false);
            // Clearing this ends any pending skip prompt, so SkipChore fades its text out.
            isWaitForSkip = false;

            // Over 0.5 seconds the background alpha follows BackOut up to about 0.5 (BackOut can
            // overshoot slightly), while the frame cover follows CircOut up to 1.
            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                resultSummaryBackground.color = resultSummaryBackground.color.OverrideAlpha(t * 0.5f);

                frame.CoverAlpha = Easing.CircOut(tracker.IntervalRate01);
                yield return WaitFor.Update();
            }

            resultSumamryContnetsTr.SetActive(true);
            tapMessageText.SetActive(false);

            // Star Event
            if (RewardStar)
            {
                // Both halves of the big star are made fully opaque here because StarEvent fades
                // them out on a previous run.
                SoundModule.PlaySound("Match3WinStarWave");
                starLeft.color = starLeft.color.OverrideAlpha(1.0f);
                starRight.color = starLeft.color;
                bigStarTr.SetActive(true);
                // The star's UI position is converted into 2D effect space so the effects line up
                // with it on screen.
                Vector3 effPos = RTPosToEffPos(bigStarTr.position);

                FXPlayer.PlayOneShot("FX/Prefab/Fx_result_star_first", effPos, 5.0f, 0.0f, 3.5f, "UIRoot/StageEffectCanvas");
                starLight = FXPlayer.Spawn("FX/Prefab/Fx_result_star_light", effPos, 0.0f, 1.0f, "UIRoot/StageEffectCanvas");
                starLight.Run();
            }

            // Goodjob
            goodjob.SetActive(true);
            StageDirectorModule.PlayVoice("Goodjob", 0.50f, true);

            // Ad block
            if (ShowDoubleBounsReward)
            {
                // Input stays blocked while the ad button slides in, so a tap cannot start hiding
                // halfway through the animation.
                InputBlockModule.Block();
                yield return ShowAdButton();
                InputBlockModule.Allow();
            }

            // Tap message block
            yield return ShowTapMessageTextChore();

            // Fixes the coin and ticket counters at their current values; CoinSendChore and the
            // ticket flight then raise them step by step themselves.
            coinStatus.SetTrackMode(false, coinStatus.CoinValue);
            eventTicketStatus.SetTrackMode(false, eventTicketStatus.EventTicketValue);

            // Example: a stage with ticketValue 2 shows the default statuses plus EventTicket, and
            // one with 0 shows only the defaults.
            StatusType visibleStatus = StatusType.Default;
            if (0 < ticketValue)
                visibleStatus |= StatusType.EventTicket;

            new PlayerStatus.SetVisibleCall()
            {
                VisibleStatus = visibleStatus,
                FixCoinToRightPosition = true,
            }.Dispatch();

            // Player status input stays disabled during the summary; HideResultSummary re-enables
            // it with a 0.15 second delay.
            new PlayerStatus.SetEnableCall()
            {
                Enable = false,
            }.Dispatch();

            // The switch comes only after the ad button and tap text finish, and the tap handler
            // acts only in ResultSummary, so earlier taps do not start hiding.
            fsm.SwitchTo(State.ResultSummary);
        }

        [FSM]
        void ResultSummary(BeginState e)
        {
            new ResultSummaryDisplaying().Dispatch();
        }

        /// <summary>
        /// Launches fireworks at random intervals of 0.1 to 1.5 seconds for as long as the entity
        /// stays initialized.
        /// </summary>
        [FSM]
        IEnumerator ResultSummary(Updating e)
        {
            while (IsInitialized)
            {
                RandomFirework();
                yield return WaitFor.Seconds(UnityEngine.Random.Range(0.10f, COIN_EVENT_RUNNING_TIME));
            }
        }

        /// <summary>
        /// Removes the ad button and tap prompt, then plays the star, coin and ticket transfers in
        /// turn. After the moneybox slides out it handles butterflies, the piggy bank and the
        /// tailoring event, and finally shrinks the contents and dispatches Ended.
        /// </summary>
        [FSM]
        IEnumerator HideResultSummary(Updating e)
        {
            new ResultSummaryHiding().Dispatch();

            if (ShowDoubleBounsReward)
            {
                InputBlockModule.Block();

                // If the player leaves without watching the offered ad, the ad unit's watch time
                // is updated, when that unit exists.
                if (!isAdWatched)
                {
                    var unit = EntitySystem.Get<DoubleBonusRewardAdUnit>();
                    if (unit != null)
                        unit.UpdateWatchTime(true);
                }

                yield return HideAdButton();
                InputBlockModule.Allow();
            }

            tapMessageText.color = tapMessageText.color.OverrideAlpha(0.0f);
            tapMessageText.SetActive(false);

            // Star Event
            if (RewardStar)
            {
                // The star flight is awaited in full before any coins move.
                yield return StarEvent();
            }

            // Coin
            Chore.Execute<float>(CoinSendChore, COIN_EVENT_RUNNING_TIME);
            TimeTracker tracker = TimeTracker.Create(COIN_EVENT_RUNNING_TIME);
            while (!tracker.IsIntervalOver)
            {
                Chore.Execute<bool>(CoinEffect, tracker.IntervalRate01 < 0.5f);
                yield return WaitFor.Seconds(0.03f);
            }

            // Extra wait of one flight time lets the last coins spawned reach the status bar.
            yield return WaitFor.Seconds(COIN_FLYING_TIME);

            if (0 < ticketValue)
            {
                List<ItemFlyData> tickets = new List<ItemFlyData>();
                tickets.Add(new ItemFlyData()
                {
                    Type = TownUtility.ItemFlyType.EventTicket,
                    Tr = moneyboxTicketIcon,
                    KeepTrVisibleStatus = true,
                    CanvasTr = GameObject.Find("UIRoot/PlayerStatusCanvas").transform,
                    Delay = 0.0f,
                    FuncOnBegin = () =>
                    {
                        // The moneybox ticket text drops to 0 as the ticket leaves, and the status
                        // bar count is set only when the flight ends.
                        TextExForLocalize.SetText(moneyboxTicketValueText, "0");
                    },
                    FuncOnEnd = () =>
                    {
                        eventTicketStatus.SetTrackMode(false, lastEventTicketCount + ticketValue);
                    },
                });

                yield return ItemFlyChore(tickets);
                yield return WaitFor.Seconds(0.20f);
            }

            // This pause applies whether or not tickets were flown.
            yield return WaitFor.Seconds(0.20f);

            // The extra status entries shown for the summary are hidden again, and input on the
            // status bar comes back slightly later.
            new PlayerStatus.SetVisibleCall()
            {
                VisibleStatus = StatusType.None,
                FixCoinToRightPosition = true,
            }.Dispatch();

            new PlayerStatus.SetEnableCall()
            {
                Enable = true,
            }.DelayedDispatch(0.15f);

            // Tween out!
            Vector2 moneyboxPosition = moneyboxTr.anchoredPosition;
            // The moneybox slides 400 units straight down from its current position over 0.5
            // seconds.
            yield return TweenAnimation.Play(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.Linear,
                RectTr = moneyboxTr,

                Duration = 0.5f,
                AnchoredPositionFrom = moneyboxPosition,
                AnchoredPositionTo = moneyboxPosition + (Vector2.down * 400.0f),
            });

            // Butterflies used on the stage are reported only for stages of kind Main.
            if (stageData.PlayInfo.Kind == Protocol.StageKind.Main)
            {
                new ButterflyCollectingEventModule.AddButterflyQuery()
                {
                    Count = stageData.UsedButterflyCountOnStage,
                }.Query();
            }

            // Piggy bank
            PayItemRow piggyBankItem = piggyBankModule.GetItem();
            if (piggyBankItem != null)
            {
                // When the piggy bank module has an item, its result dialog is shown and awaited
                // before the tailoring step; the tailoring progress is moved to the last sibling
                // so it keeps drawing over its siblings.
                PiggyBankResultDialog piggyBankDialog = PiggyBankResultDialog.Show(piggyBankItem.ArgMin, piggyBankItem.ArgMax, piggyBankModule.LastCurrentCoin, piggyBankModule.LastAddedCoin, DialogOptions.NoBackground);
                if (tailorEventScript != null)
                    tailorEventScript.transform.SetAsLastSibling();

                yield return DialogEx.WaitForClose(piggyBankDialog);
            }

            // The tailoring progress tweens in and counts up, and if a reward was granted it shows
            // the reward and waits for a tap.
            if (tailorEventScript != null)
            {
                tailorEventScript.ShowTween();
                yield return WaitFor.GameSeconds(0.5f);
                yield return tailorEventScript.AddCount();
                yield return WaitFor.GameSeconds(0.2f);
                if (tailorClassEventModule.IsRewarded())
                {
                    yield return tailorEventScript.DisplayRewarded(tailorClassEventModule.LastRewardItem, tailorClassEventModule.TailorClassWinCount, tapMessageText);
                    isWaitForContinue = true;

                    // The first firework comes after 0.5 seconds of waiting, and each later one
                    // after a random 0.1 to 1.5 seconds, timed with Time.deltaTime.
                    float nextTextFirework = 0.5f;
                    while(isWaitForContinue)
                    {
                        nextTextFirework -= Time.deltaTime;
                        if (nextTextFirework < 0.0f)
                        {
                            RandomFirework();
                            nextTextFirework = UnityEngine.Random.Range(0.10f, COIN_EVENT_RUNNING_TIME);
                        }

                        yield return WaitFor.Update();
                    }

                    tapMessageText.SetActive(false);
                }
            }

            yield return WaitFor.Seconds(COIN_FLYING_TIME);

            // Ready to leave!
            tracker.Reset(0.5f);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.BackIn(tracker.IntervalRate01);
                resultSumamryContnetsTr.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(0f, 0f, 1.0f), t);

                yield return WaitFor.Update();
            }
            // Scale goes back to one after hiding so the contents appear at full size the next
            // time the summary shows.
            resultSumamryContnetsTr.SetActive(false);
            resultSumamryContnetsTr.localScale = Vector3.one;
            // The machine is back in Nothing before Ended goes out, so NextStep is accepted again.
            fsm.SwitchTo(State.Nothing);
            yield return Exitable.Dispatch(new Ended());
        }

        /// <summary>
        /// The three checks are independent, so a single tap can start hiding, dismiss the skip
        /// prompt and end the tailoring wait all at once.
        /// </summary>
        [Handler(filter: "./TouchResult")]
        void Handler(InputAssistant.PointerClicked msg)
        {
            if (fsm.CurrentState == State.ResultSummary)
            {
                fsm.SwitchTo(State.HideResultSummary);
            }

            if (isWaitForSkip)
            {
                HapticModule.TriggerHaptic(HapticType.UI);
                isWaitForSkip = false;
                skippedMsg.Dispatch();
            }

            if (isWaitForContinue)
            {
                HapticModule.TriggerHaptic(HapticType.UI);
                isWaitForContinue = false;
            }
        }

        /// <summary>
        /// Acts only while in ResultSummary. It removes the ad button and clears the offer flag,
        /// then pauses with input blocked. After that it shows the ad and, if the ad was shown,
        /// waits for its result before bringing the tap prompt back.
        /// </summary>
        [Handler(filter: "./WatchAdButton")]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if(fsm.CurrentState == State.ResultSummary)
            {
                InputBlockModule.Block();

                // Device Optimize: Touch Effect can be displayed during AD video playing.
                // So We turn off the text if the A button is touched.
                tapMessageText.SetActive(false);

                ShowDoubleBounsReward = false;
                yield return HideAdButton();
                adButtonTr.SetActive(false);
                yield return WaitFor.Seconds(1.0f);
                InputBlockModule.Allow();
                // This is set before the ad runs, so the watch-time update in HideResultSummary is
                // skipped even if the ad fails to show.
                isAdWatched = true;

                if (adModule.Show(AdKind.DoubleBonusReward))
                {
                    var wait = WaitFor.Message<AdModule.WatchFinished>();
                    yield return wait;

                    // Only a successful watch adds a second one-second input block, which holds
                    // taps off briefly after returning from the ad.
                    if (wait.Message.Success)
                    {
                        InputBlockModule.Block();
                        yield return WaitFor.Seconds(1.0f);
                        InputBlockModule.Allow();
                    }
                }

                // The tap prompt returns in every case: ad shown or not, and finished successfully
                // or not.
                yield return ShowTapMessageTextChore();
            }
        }

        [Handler(Local = true)]
        void Handler_Clicked(InputAssistant.Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);
        }

        /// <summary>
        /// Fades the tap prompt in linearly over COIN_FLYING_TIME, then sets alpha 1 because the
        /// last frame of the loop may stop just short of it.
        /// </summary>
        IEnumerator ShowTapMessageTextChore()
        {
            tapMessageText.color = tapMessageText.color.OverrideAlpha(0.0f);
            tapMessageText.SetActive(true);

            TimeTracker tracker = TimeTracker.Create(COIN_FLYING_TIME);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                tapMessageText.color = tapMessageText.color.OverrideAlpha(t);
                yield return WaitFor.Update();
            }

            tapMessageText.color = tapMessageText.color.OverrideAlpha(1.0f);
        }

        /// <summary>
        /// Moves the moneybox and ad button from their out hints to their in hints over 0.35
        /// seconds with CubicOut, then sets the end values exactly.
        /// </summary>
        IEnumerator ShowAdButton()
        {
            adButtonTr.SetActive(true);

            TimeTracker tracker = TimeTracker.Create(0.35f);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.CubicOut(tracker.IntervalRate01);
                moneyboxTr.anchoredPosition = Vector3.LerpUnclamped(frameOriginHint.anchoredPosition, frameWithAdButtonHint.anchoredPosition, t);
                adButtonTr.anchoredPosition = Vector3.LerpUnclamped(adButtonOutHint.anchoredPosition, adButtonInHint.anchoredPosition, t);
                adButtonTr.localScale = Vector3.LerpUnclamped(adButtonOutHint.localScale, adButtonInHint.localScale, t);
                yield return WaitFor.Update();
            }

            moneyboxTr.anchoredPosition = frameWithAdButtonHint.anchoredPosition;
            adButtonTr.anchoredPosition = adButtonInHint.anchoredPosition;
            adButtonTr.localScale = adButtonInHint.localScale;
        }

        IEnumerator HideAdButton()
        {
            TimeTracker tracker = TimeTracker.Create(0.35f);
            while (!tracker.IsIntervalOver)
            {
                // Runs the same motion backwards: at half time CubicIn gives 0.125, so t is 0.875
                // and the parts have moved only slightly, speeding up toward the origin layout.
                float t = 1.0f - Easing.CubicIn(tracker.IntervalRate01);
                moneyboxTr.anchoredPosition = Vector3.LerpUnclamped(frameOriginHint.anchoredPosition, frameWithAdButtonHint.anchoredPosition, t);
                adButtonTr.anchoredPosition = Vector3.LerpUnclamped(adButtonOutHint.anchoredPosition, adButtonInHint.anchoredPosition, t);
                adButtonTr.localScale = Vector3.LerpUnclamped(adButtonOutHint.localScale, adButtonInHint.localScale, t);
                yield return WaitFor.Update();
            }

            moneyboxTr.anchoredPosition = frameOriginHint.anchoredPosition;
            adButtonTr.anchoredPosition = adButtonOutHint.anchoredPosition;
            adButtonTr.localScale = adButtonOutHint.localScale;
            adButtonTr.SetActive(false);
        }

        /// <summary>
        /// Allowed only from Nothing (start the moneybox) and from Moneybox (start the summary);
        /// calls in any other state are logged as errors and change nothing.
        /// </summary>
        public void NextStep()
        {
            if (fsm.CurrentState == State.Nothing)
            {
                fsm.SwitchTo(State.ShowMoneybox);
            }
            else if (fsm.CurrentState == State.Moneybox)
            {
                fsm.SwitchTo(State.ShowResultSummary);
            }
            else
            {
                Debug.LogError("Invalid request: CurrentState=" + fsm.CurrentState);
            }
        }

        /// <summary>
        /// Stores the gold amount and shows it in the moneybox; CoinSendChore also calls this every
        /// frame to show the remaining gold.
        /// </summary>
        public void Set(int value)
        {
            goldValue = value;
            TextExForLocalize.SetText(moneyboxGoldValueText, goldValue.ToString());
        }

        /// <summary>
        /// Measures how long one UI world unit is in 2D camera space by projecting the UI points
        /// (0,0,0) and (1,0,0) through the viewport, then scales the input by that length. Example:
        /// if that length is 0.5, (2,1,0) becomes (1,0.5,0). No offset is added.
        /// </summary>
        private Vector3 RTPosToEffPos(Vector3 rtPos)
        {
            Vector3 viewPos = cameraUI.WorldToViewportPoint(Vector3.zero);
            Vector3 effPos01 = camera2D.ViewportToWorldPoint(viewPos);

            viewPos = cameraUI.WorldToViewportPoint(Vector3.right);
            Vector3 effPos02 = camera2D.ViewportToWorldPoint(viewPos);

            return rtPos * (Vector3.Distance(effPos01, effPos02));
        }

        /// <summary>
        /// Over 0.7 seconds the big star flies to the status bar star icon while shrinking,
        /// spinning and fading. The mini star follows it and fades in, and the star light effect is
        /// kept on the big star. The mini star then pops and fades at the icon.
        /// </summary>
        private IEnumerator StarEvent()
        {
            SoundModule.PlaySound("Match3WinStarWave");

            miniStarImage.color = miniStarImage.color.OverrideAlpha(0.0f);
            miniStar.SetActive(true);
            miniStar.localScale = Vector3.one;
            miniStar.position = bigStarTr.position;

            Vector3 scaleStart = bigStarTr.localScale;
            Vector3 scaleEnd = Vector3.one * 0.13f;

            Vector3 posStart = bigStarTr.position;
            TimeTracker tracker = TimeTracker.Create(0.70f);
            while (!tracker.IsIntervalOver)
            {
                // The target is read again every frame, so the star follows the icon if it moves.
                Vector3 posEnd = playerStatus.GetIconTransform(StatusType.Star).position;
                // x follows SineIn and y follows QuartOut, so the star rises first and sweeps
                // sideways late, giving a curved path.
                float tx = Easing.SineIn(tracker.IntervalRate01);
                float ty = Easing.QuartOut(tracker.IntervalRate01);
                bigStarTr.position = new Vector3(Mathf.Lerp(posStart.x, posEnd.x, tx), Mathf.Lerp(posStart.y, posEnd.y, ty));
                miniStar.position = bigStarTr.position;
                starLight.SetPosition(RTPosToEffPos(bigStarTr.position));

                float ts = Easing.QuadOut(tracker.IntervalRate01);
                bigStarTr.localScale = Vector3.LerpUnclamped(scaleStart, scaleEnd, ts);
                miniStar.localScale = bigStarTr.localScale;
                starLight.SetScale(bigStarTr.localScale.x);

                float tr = Easing.CubicIn(tracker.IntervalRate01);
                bigStarTr.localRotation = Quaternion.identity;
                // Rotation is rebuilt from identity each frame, so CubicIn brings the total turn
                // to exactly -360 degrees at the end.
                bigStarTr.Rotate(Vector3.forward, tr * -360.0f);
                miniStar.localRotation = bigStarTr.localRotation;
                starLight.Fx.localRotation = bigStarTr.localRotation;

                starLeft.color = starLeft.color.OverrideAlpha(1.0f - tx);
                starRight.color = starLeft.color;

                miniStarImage.color = miniStarImage.color.OverrideAlpha(tx);
                // The background alpha falls from 0.5 to 0.25 along the same curve as the
                // horizontal motion.
                resultSummaryBackground.color = resultSummaryBackground.color.OverrideAlpha(0.5f - tx * 0.25f);

                yield return WaitFor.Update();
            }

            // The big star goes back to its starting position, scale and rotation so it can be
            // shown again.
            bigStarTr.SetActive(false);
            bigStarTr.position = posStart;
            bigStarTr.localScale = scaleStart;
            bigStarTr.localRotation = Quaternion.identity;
            starLight.Despawn(0.0f);
            starLight = null;
            resultSummaryBackground.color = resultSummaryBackground.color.OverrideAlpha(0.25f);

            // Over 0.2 seconds the mini star doubles in size and fades out, while the status bar
            // star pops and its counter is put back into track mode.
            Vector3 currentScale = miniStar.localScale;
            Vector3 nextScale = currentScale * 2.0f;
            SoundModule.PlaySound("Match3WinStarWaveEnd");
            playerStatus.PopAnimation(StatusType.Star);
            starStatus.SetTrackMode(true, 0);
            tracker.Reset(0.20f);
            while (!tracker.IsIntervalOver)
            {
                miniStar.localScale = Vector3.LerpUnclamped(currentScale, nextScale, tracker.IntervalRate01);
                miniStarImage.color = miniStarImage.color.OverrideAlpha(1.0f - tracker.IntervalRate01);
                yield return WaitFor.Update();
            }

            miniStar.SetActive(false);
            miniStar.localScale = Vector3.one;
            miniStar.position = posStart;
            miniStar.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Flies one pooled coin from the moneybox gold icon to the status bar coin icon in
        /// COIN_FLYING_TIME, with x on CubicIn and y linear. Both scales are 1.3, so its size stays
        /// the same. On arrival it plays feedback, resets the coin and returns it to the pool.
        /// </summary>
        private IEnumerator CoinEffect(bool isSound)
        {
            GameObject go = PrefabPool.Spawn("UI/clearCoin", "UIRoot/PlayerStatusCanvas", "clearCoin");
            Transform tr = go.transform;
            tr.SetActive(true);
            Vector3 start = moneyboxGoldIcon.position;
            Vector3 end = playerStatus.GetIconTransform(StatusType.Coin).position;

            Vector3 scaleStart = Vector3.one * 1.3f;
            Vector3 scaleEnd = Vector3.one * 1.3f;

            TimeTracker tracker = TimeTracker.Create(COIN_FLYING_TIME);
            while (!tracker.IsIntervalOver)
            {
                float tx = Easing.CubicIn(tracker.IntervalRate01);
                float ty = tracker.IntervalRate01;

                tr.position = new Vector3(Mathf.Lerp(start.x, end.x, tx), Mathf.Lerp(start.y, end.y, ty));

                float ts = Easing.QuadOut(tracker.IntervalRate01);
                tr.localScale = Vector3.LerpUnclamped(scaleStart, scaleEnd, ts);

                yield return WaitFor.Update();
            }

            if (isSound)
            {
                SoundModule.PlaySound("Match3BonusGoldCount");
            }

            HapticModule.TriggerHaptic(HapticType.StageDefault);

            var coinImage = tr.GetComponent<Image>();
            playerStatus.PushAnimation(StatusType.Coin);
            FXPlayer fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_coin_get_01", end, 1f, 0.0f, 100.0f, "UIRoot/PlayerStatusCanvas");
            // The arrival effect is only adjusted when PlayOneShot returned one.
            if (fx != null)
            {
                fx.Fx.SetLayer("UI");
                fx.Fx.position = end;
            }

            tr.SetActive(false);
            tr.localScale = scaleStart;
            coinImage.color = coinImage.color.OverrideAlpha(1.0f);
            PrefabPool.Despawn(go);
        }

        /// <summary>
        /// Counts the moneybox gold down to zero over runningTime. The status bar coin counter
        /// rises over its own runningTime, which starts one COIN_FLYING_TIME later so the first
        /// coins have landed; the loop ends when both timers are done.
        /// </summary>
        private IEnumerator CoinSendChore(float runningTime)
        {
            int resultGold = goldValue;
            TimeTracker tracker = TimeTracker.Create(runningTime);
            TimeTracker tracker2 = TimeTracker.Create(COIN_FLYING_TIME);
            bool isTracker2Start = false;

            int totalSendGold = 0;
            while (!tracker.IsIntervalOver || !tracker2.IsIntervalOver)
            {
                // On the frame the initial delay finishes, tracker2 is restarted for the count-up
                // and no coins are added that frame.
                if(!isTracker2Start && tracker2.IsIntervalOver)
                {
                    isTracker2Start = true;
                    tracker2.Reset(runningTime);
                }
                else if (isTracker2Start)
                {
                    // Example: with 100 gold and tracker2 at 0.25 the target total is 25; if 20
                    // were already sent, 5 are added, so coins are never counted twice.
                    int nextTotal = Mathf.Min(Mathf.CeilToInt(resultGold * tracker2.IntervalRate01), resultGold);
                    int addCoin = nextTotal - totalSendGold;
                    if (0 < addCoin)
                    {
                        totalSendGold += addCoin;
                        coinStatus.SetTrackMode(false, coinStatus.CoinValue + addCoin);
                    }
                }

                if (!tracker.IsIntervalOver)
                {
                    // Example: with 100 gold at rate 0.5 the moneybox shows 50; after the
                    // countdown ends it keeps showing 0 while the count-up finishes.
                    Set(Mathf.Max(0, resultGold - Mathf.CeilToInt(resultGold * tracker.IntervalRate01)));
                }
                else
                {
                    Set(0);
                }

                yield return WaitFor.Update();
            }

            coinStatus.SetTrackMode(true, 0);
        }

        /// <summary>
        /// A second call while a prompt is pending is ignored, so only one SkipChore runs at a
        /// time.
        /// </summary>
        public void ShowSkip()
        {
            if (isWaitForSkip)
                return;

            isWaitForSkip = true;
            skipChore = Chore.Execute(SkipChore);
        }

        /// <summary>
        /// Fades the skip text in over 0.5 seconds, holds it while isWaitForSkip is set, then fades
        /// it out over 0.5 seconds. Each value is applied after the frame wait, so the last frame
        /// reaches full alpha.
        /// </summary>
        IEnumerator SkipChore()
        {
            skipText.color = Color.white.OverrideAlpha(0.0f);
            skipText.SetActive(true);

            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (!tracker.IsIntervalOver)
            {
                yield return WaitFor.Update();
                float t = Easing.CircOut(tracker.IntervalRate01);
                skipText.color = Color.white.OverrideAlpha(t);
            }

            while (isWaitForSkip)
                yield return WaitFor.Update();

            tracker.Reset(0.5f);
            while (!tracker.IsIntervalOver)
            {
                yield return WaitFor.Update();

                float t = Easing.CircIn(tracker.IntervalRate01);
                skipText.color = Color.white.OverrideAlpha(1.0f - t);
            }

            skipText.SetActive(false);
        }

        private void RandomFirework()
        {
            // Range(0, 5) yields 0 to 4, so 2 out of 5 fireworks are large; small ones pick
            // variant 1, 2 or 3 from Range(1, 4).
            bool isLarge = UnityEngine.Random.Range(0, 5) < 2;
            string fxName = isLarge ? "FX/Prefab/Fx_firework_L_01_UI" : $"FX/Prefab/Fx_firework_S_0{UnityEngine.Random.Range(1, 4)}_UI";
            // The spot is chosen in UI units (x from -1 to 1, y from -0.4 to 0.2) and scaled into
            // 2D effect space.
            Vector3 rtPos = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-0.40f, 0.20f));

            FXPlayer fx = FXPlayer.Spawn(fxName, RTPosToEffPos(rtPos), "UIRoot/StageEffectCanvas");
            fx.Fx.Rotate(Vector3.right, -90.0f);
            fx.SetScale(2.0f);
            fx.SetSortingOrder(stageEffectCanvas.sortingOrder);
            // The effect runs and is despawned after 5 seconds with an explosion-sound callback,
            // passing 2.0 for large fireworks and 1.0 for small ones as the last argument.
            fx.RunAndDespawnWithAction(5.0f, () =>
            {
                SoundModule.PlaySound("Effect_FireworkExplode");
            }, (isLarge ? 2.0f : 1.0f));
        }
    }
}
