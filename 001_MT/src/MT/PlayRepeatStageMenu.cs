/*
 * Runs the repeat-stage bonus button in the town menu. The button is visible only while
 * stageProgressModule reports the repeat stage unlocked, and while it is shown a chore updates its
 * countdown each second and hides the button once time runs out. A click or a PlayCurrentStageCall
 * opens a progress dialog over 15 stages, which animates the slider from RepeatStageLast toward
 * RepeatStageCurrent. That animation grants the milestone rewards at stages 3, 7 and 15 and stores
 * progress after each step. A confirmed dialog checks the unlock and a heart, then dispatches
 * OpenStageCall; any other ending dispatches RunwayLevelPopupFinished. The Reward1 to Reward3
 * clicks open preview dialogs for the same milestones.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class PlayRepeatStageMenu : MenuEntity
    {
        public class PlayCurrentStageCall : MessageBase
        {
            public PlayCurrentStageCall()
            {
            }
        }

        public class CurrentStageUpdated : MessageBase
        {
            public CurrentStageUpdated()
            {
            }
        }

        /// <summary>
        /// Dispatched whenever the progress flow ends without opening a stage: the dialog was
        /// cancelled, the level had closed, or the heart purchase failed.
        /// </summary>
        public class RunwayLevelPopupFinished : MessageBase
        {
            public RunwayLevelPopupFinished()
            {
            }
        }

        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage/Timer")]
        private RectTransform timerRectTr;
        [SceneObject("UIRoot/TownMenuCanvas/PlayRepeatStage/Text")]
        private Text timerText;

        [Injection]
        private SyncReportModule syncModule;
        [Injection]
        private StageProgressModule stageProgressModule;
        public override MenuType MenuType => MenuType.PlayRepeatStage;

        /// <summary>
        /// Created once in OnSetup, started by ShowAnimation and reset by HideAnimation, so the
        /// countdown runs only while the button is shown.
        /// </summary>
        [Managed]
        Chore updateValueChore;

        protected override bool OnSetup()
        {
            updateValueChore = Chore.Create(UpdateValueChore);

            // The button shows only when visibility is requested and the repeat stage is unlocked.
            // Either one being false hides it.
            CheckVisibleCondition = value =>
            {
                if (value && stageProgressModule.IsRepeatStageUnlocked)
                {
                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }

        #region Handler
        [Handler("TownMenuCanvas/PlayRepeatStage", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible) yield break;            //안보일때 클릭예외

            SoundModule.PlaySound("ButtonClick");

            SelectedMsg.Dispatch();

            yield return ProgressDialogChore().AndContinue();
        }

        [Handler(ChoreScheme.Single)]
        IEnumerator Handler(PlayCurrentStageCall call)
        {
            yield return ProgressDialogChore().AndContinue();
        }

        [Handler("./Reward1")]
        IEnumerator Handler_Reward1(InputAssistant.Clicked msg)
        {
            yield return ShowRewardPreview(0);
        }

        [Handler("./Reward2")]
        IEnumerator Handler_Reward2(InputAssistant.Clicked msg)
        {
            yield return ShowRewardPreview(1);
        }

        [Handler("./Reward3")]
        IEnumerator Handler_Reward3(InputAssistant.Clicked msg)
        {
            yield return ShowRewardPreview(2);
        }

        /// <summary>
        /// Maps preview index 0, 1 and 2 to milestone stages 3, 7 and 15. Any other index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        IEnumerator ShowRewardPreview(int index)
        {
            int stageNumber;
            switch (index)
            {
                case 0: stageNumber = 3; break;
                case 1: stageNumber = 7; break;
                case 2: stageNumber = 15; break;
                default: throw new ArgumentOutOfRangeException();
            }

            int rewardCoin;
            int rewardBoosterIndex;
            if (GetRepatStageReward(stageNumber, out rewardCoin, out rewardBoosterIndex) == false)
                yield break;

            // The title reads as already rewarded once RepeatStageLast has reached the milestone.
            // For example, RepeatStageLast 8 with index 1 (stage 7) uses desc_rewardedPreview,
            // while RepeatStageLast 5 uses desc_rewardPreview.
            var title = (BasicStorage.RepeatStageLast >= stageNumber) ? I18N.GetText("desc_rewardedPreview") : I18N.GetText("desc_rewardPreview");
            var dialog = BasicDialog.Show(title, string.Empty, I18N.GetText("btn_ok"), null, "UI/BonusLevelRewardPreviewDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
            var rectTr = dialog.Tr;

            // 보상 아이콘
            rectTr.FindChildByPath<RectTransform>("Icon/Reward1").SetActive(index == 0);
            rectTr.FindChildByPath<RectTransform>("Icon/Reward2").SetActive(index == 1);
            rectTr.FindChildByPath<RectTransform>("Icon/Reward3").SetActive(index == 2);

            // 보상 값
            var coinText = rectTr.FindChildByPath<Text>("Rewards/RewardCoin/Text");
            coinText.SetText(rewardCoin.ToString());

            // Booster icon children are matched by name against the booster index plus one.
            // Booster index 2 activates the child named "3" and deactivates every other child.
            var boosterIconName = (rewardBoosterIndex + 1).ToString();
            var rewardBoosterIconParent = rectTr.FindChildByPath<RectTransform>("Rewards/RewardBooster/Icon");
            for (int i = 0; i < rewardBoosterIconParent.childCount; ++i)
            {
                var child = rewardBoosterIconParent.GetChild(i);
                child.SetActive(child.name == boosterIconName);
            }

            yield return dialog.WaitForClose();
        }

        #endregion

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140);
        }

        protected override IEnumerator ShowAnimation()
        {
            updateValueChore.Execute();

            var from = RectTr.anchoredPosition.OverrideY(-140);
            var to = RectTr.anchoredPosition.OverrideY(20);
            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            updateValueChore.Reset();

            var from = RectTr.anchoredPosition.OverrideY(20);
            var to = RectTr.anchoredPosition.OverrideY(-140);

            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Loops while the menu is initialized and stops early once time runs out.
        /// </summary>
        IEnumerator UpdateValueChore()
        {
            while (IsInitialized)
            {
                var remainTime = stageProgressModule.RemainTimeForRepeatStage;

                // More than 9 whole days remaining hides the timer badge entirely. Otherwise the
                // badge is resized to the text's preferred width plus 30 units.
                if (remainTime.Days > 9)
                {
                    timerRectTr.SetActive(false);
                }
                else
                {
                    var text = I18N.GetLocalizedTimeSpanShort(remainTime);

                    timerRectTr.SetActive(true);
                    timerText.SetText(text);
                    timerRectTr.sizeDelta = timerRectTr.sizeDelta.OverrideX(timerText.preferredWidth + 30);
                }

                // Under one second left, it waits half a second, then hides the button through
                // SetVisible with animation and ends this chore.
                if (remainTime.TotalSeconds < 1)
                {
                    yield return WaitFor.Seconds(0.5f);
                    SetVisible(MenuType.ToString(), false, false, isInstant: false);

                    yield break;
                }

                yield return WaitFor.Seconds(1);
            }
        }

        IEnumerator ProgressDialogChore()
        {
            // The content text switches to the all-clear message when RepeatStageLast is already
            // 15 or more.
            ClosableDialog dialog = ClosableDialog.Show(I18N.GetText("desc_specialLevel_01"), BasicStorage.RepeatStageLast < 15 ? I18N.GetText("desc_specialLevel_02") : I18N.GetText("desc_levelAllClear_04"), I18N.GetText("btn_start"), "UI/BonusLevelProgressDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            var dialogTr = dialog.Tr;

            // Ties this menu to the dialog's transform for message dispatch until it is
            // unregistered after the dialog closes.
            DispatcherNodeComponent.Register(dialogTr, this);

            // 초기값
            var progress = dialogTr.FindChildByPath<Slider>("Progress");
            // Progress is a fraction of 15 stages, capped at 1. RepeatStageLast 6 gives 0.4, and
            // 20 gives 1.
            progress.value = Mathf.Min(BasicStorage.RepeatStageLast, 15) / 15.0f;

            var fillTr = dialogTr.FindChildByPath<RectTransform>("Progress/Fill");
            var markerTr = dialogTr.FindChildByPath<RectTransform>("Progress/Marker");
            var markerText = markerTr.FindChildByPath<Text>("Text");

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2 is
            // the top-right corner. The marker therefore tracks the fill's right edge.
            var corenrs = new Vector3[4];
            fillTr.GetWorldCorners(corenrs);
            markerTr.position = markerTr.position.OverrideX(corenrs[2].x);
            markerText.SetText(Mathf.Min(BasicStorage.RepeatStageLast, 15).ToString());

            // 남은 시간
            var dialogTimerTr = dialogTr.FindChildByPath<RectTransform>("Time");

            // Stays null when the badge is hidden, in which case the cleanup after close has
            // nothing to stop.
            Chore timerUpdateChore = null;
            {
                var remainTime = stageProgressModule.RemainTimeForRepeatStage;
                if (remainTime.Days > 9)
                {
                    dialogTimerTr.SetActive(false);
                }
                else
                {
                    dialogTimerTr.SetActive(true);
                    timerUpdateChore = Chore.Execute(DialogTimerUdpateChore, dialogTimerTr);
                }
            }

            UpdateDialogRewardState(dialogTr, BasicStorage.RepeatStageLast);
            markerTr.SetActive(BasicStorage.RepeatStageLast < 15);
            yield return dialog.WaitForOpen();

            // Animates one stage at a time from RepeatStageLast + 1 up to RepeatStageCurrent - 1,
            // and never past 15. Example: Last 2 and Current 8 give i = 3..7, five steps, with
            // reward dialogs at 3 and 7. Current 20 caps the bound at 16, so the last step is 15.
            for (int i = (BasicStorage.RepeatStageLast + 1); i < Mathf.Min(BasicStorage.RepeatStageCurrent, 16); ++i)
            {
                // RepeatStageLast equals i - 1 here because it was written at the end of the
                // previous step. Each 0.3 second segment therefore starts where the last one
                // ended.
                var fromValue = BasicStorage.RepeatStageLast / 15.0f;
                var toValue = i / 15.0f;
                var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
                while (!tracker.IsIntervalOver)
                {
                    var t = tracker.IntervalRate01;

                    progress.value = Mathf.LerpUnclamped(fromValue, toValue, t);

                    fillTr.GetWorldCorners(corenrs);
                    markerTr.position = markerTr.position.OverrideX(corenrs[2].x);

                    yield return WaitFor.Update();
                }

                // Progress is saved before the reward is granted. Since the loop starts at
                // RepeatStageLast + 1, a finished step is neither animated nor rewarded again the
                // next time the dialog opens.
                BasicStorage.RepeatStageLast = i;
                markerText.SetText(Mathf.Min(BasicStorage.RepeatStageLast, 15).ToString());

                yield return CheckBonusStageReward(i);
                // Refreshes the arrows and effects after each step, so a milestone's arrow
                // disappears right after its reward dialog closes.
                UpdateDialogRewardState(dialogTr, BasicStorage.RepeatStageLast);

                if (BasicStorage.RepeatStageLast >= 15)
                {
                    var contentText = dialogTr.FindChildByName<Text>("ContentText");
                    contentText.SetLocalizedText("desc_levelAllClear_04");
                }
            }

            // If the loop reached 15 while the marker was still showing, the marker shrinks to
            // zero with BackIn and is then hidden. Its scale is restored so it appears at full
            // size the next time it is activated.
            if (markerTr.GetActiveSelf() && BasicStorage.RepeatStageLast >= 15)
            {
                yield return dialog.WaitForOpen();

                var from = markerTr.localScale;
                var to = new Vector3(0.0f, 0.0f, 1.0f);
                var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
                while (!tracker.IsIntervalOver)
                {
                    yield return WaitFor.Update();

                    var t = Easing.BackIn(tracker.IntervalRate01);
                    markerTr.localScale = Vector3.LerpUnclamped(from, to, t);
                }

                markerTr.SetActive(false);
                markerTr.localScale = from;
            }

            yield return dialog.WaitForClose();

            // Unregisters only after close, because the reward and milestone dialogs inside the
            // loop still run while this dialog is open.
            DispatcherNodeComponent.Unregister(dialogTr, this);

            // Stops the dialog's timer chore if it is still running. The timer can also have ended
            // by itself.
            Smart.Cleanup(ref timerUpdateChore);

            // Only a confirmed dialog goes on to play. Cancelling or touching outside ends the
            // flow with RunwayLevelPopupFinished.
            if (dialog.IsConfirmed)
            {
                yield return PlayStageImpl().AndContinue();
            }
            else
            {
                new RunwayLevelPopupFinished().Dispatch();
            }
        }

        /// <summary>
        /// Updates the dialog's time label every second. Under one second left, the loop exits and
        /// the time row is hidden.
        /// </summary>
        IEnumerator DialogTimerUdpateChore(RectTransform timerTr)
        {
            var text = timerTr.FindChildByPath<Text>("Time");

            while (IsInitialized)
            {
                var remainTime = stageProgressModule.RemainTimeForRepeatStage;

                if (remainTime.TotalSeconds < 1)
                    break;

                text.SetLocalizedTimeSpanShort(remainTime);

                yield return WaitFor.Seconds(1);
            }

            timerTr.SetActive(false);
        }

        IEnumerator PlayStageImpl()
        {
            // The unlock can lapse while the dialog is open, so it is checked again before
            // spending a heart.
            if (!stageProgressModule.IsRepeatStageUnlocked)
            {
                var dialog = ClosableDialog.Show(I18N.GetText("desc_timeOver"), I18N.GetText("desc_levelClosed"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                yield return dialog.WaitForClose();
                new RunwayLevelPopupFinished().Dispatch();
                yield break;
            }

            if (!Heart.CanUse(1))
            {
                // The flag is set only by the success callback. If Heart.Buy finishes without
                // calling it, the flow ends with RunwayLevelPopupFinished and no stage opens.
                bool result = false;
                System.Action funcOnSuccess = () =>
                {
                    result = true;

                    SoundModule.PlaySound("AddLife");
                };

                yield return Heart.Buy(funcOnSuccess);
                if (result == false)
                {
                    new RunwayLevelPopupFinished().Dispatch();
                    yield break;
                }
            }

            //plays stage
            StageSelectionCanvasController.OpenStageCall call = new StageSelectionCanvasController.OpenStageCall();
            // Wraps the stage number into 1..100: RepeatStageCurrent 1 gives 1, 100 gives 100, 101
            // gives 1, and 250 gives 50.
            call.StageNumber = (BasicStorage.RepeatStageCurrent - 1) % 100 + 1;
            call.Group = BasicStorage.RepeatStageGroup;
            call.FallbackGroup = "RepeatS01";
            call.Dispatch();
        }

        IEnumerator CheckBonusStageReward(int stageNumber)
        {
            int rewardCoin;
            int rewardBoosterIndex;
            // Stages other than 3, 7 and 15 give no reward, so this returns at once and the
            // progress loop moves on to the next step.
            if (GetRepatStageReward(stageNumber, out rewardCoin, out rewardBoosterIndex) == false)
                yield break;

            var dialog = BasicDialog.Show(I18N.GetText("desc_specialLevel_03"), string.Empty, I18N.GetText("desc_specialLevel_04"), null, "UI/BonusLevelRewardDialog", "PopupShow01", DialogOptions.AutoCloseChildDialog);
            var rectTr = dialog.Tr;

            // 보상 값
            var coinText = rectTr.FindChildByPath<Text>("Rewards/RewardCoin/Text");
            coinText.SetText(rewardCoin.ToString());

            var boosterIconName = (rewardBoosterIndex + 1).ToString();
            var rewardBoosterIconParent = rectTr.FindChildByPath<RectTransform>("Rewards/RewardBooster/Icon");
            for (int i = 0; i < rewardBoosterIconParent.childCount; ++i)
            {
                var child = rewardBoosterIconParent.GetChild(i);
                child.SetActive(child.name == boosterIconName);
            }

            yield return dialog.WaitForClose();

            // Input is blocked while the reward items are built and GainStoryReward is called,
            // then allowed again. The call itself is not waited on.
            InputBlockModule.Block(null, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

            var items = new System.Collections.Generic.List<ServerItem>();
            items.Add(ServerItem.NewCoin(rewardCoin));
            var boosterType = SyncResources.BoosterIndexToType(rewardBoosterIndex);
            items.Add(ServerItem.NewStackable(boosterType, 1));

            // The event id joins the unlocked main stage number, the stage group and the milestone
            // stage. For example, main stage 40, group A and stage 7 give RepeatStage_40_A_7.
            var eventId = string.Format("RepeatStage_{0}_{1}_{2}", BasicStorage.RepeatStageUnlockedMainStageNumber, stageProgressModule.RepeatStageGroup, stageNumber);
            syncModule.GainStoryReward(eventId, items);

            InputBlockModule.Allow();
        }

        /// <summary>
        /// Milestone table shared by the preview and the grant, so both always show the same
        /// values: 3 gives 200 coins and booster 0, 7 gives 500 coins and booster 2, and 15 gives
        /// 1000 coins and booster 1. Any other stage returns false with 0 coins and booster -1.
        /// </summary>
        bool GetRepatStageReward(int stageNumber, out int rewardCoin, out int rewardBoosterIndex)
        {
            switch (stageNumber)
            {
                case 3:
                    rewardCoin = 200;
                    rewardBoosterIndex = 0;
                    return true;

                case 7:
                    rewardCoin = 500;
                    rewardBoosterIndex = 2;
                    return true;

                case 15:
                    rewardCoin = 1000;
                    rewardBoosterIndex = 1;
                    return true;
            }

            rewardCoin = 0;
            rewardBoosterIndex = -1;
            return false;
        }

        /// <summary>
        /// Marks each milestone as received once its stage has been reached. Stage 7, for example,
        /// marks rewards 1 and 2 as received and reward 3 as not.
        /// </summary>
        void UpdateDialogRewardState(RectTransform dialogTr, int stageNumber)
        {
            UpdateDialogRewardState(dialogTr, "1", stageNumber >= 3);
            UpdateDialogRewardState(dialogTr, "2", stageNumber >= 7);
            UpdateDialogRewardState(dialogTr, "3", stageNumber >= 15);
        }

        /// <summary>
        /// A received milestone hides its progress arrow and enables every UIEffect under its
        /// reward. An unreceived one shows the arrow and disables the effects.
        /// </summary>
        void UpdateDialogRewardState(RectTransform dialogTr, string suffix, bool isReceived)
        {
            var arrowTr = dialogTr.FindChildByPath<RectTransform>("Progress/Arrow" + suffix);
            var effects = dialogTr.FindChildByPath<RectTransform>("Rewards/Reward" + suffix).GetComponentsInChildren<UIEffect>();

            arrowTr.SetActive(!isReceived);

            foreach (var effect in effects)
            {
                effect.enabled = isReceived;
            }
        }
    }
}
