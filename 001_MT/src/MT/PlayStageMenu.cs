/*
 * Drives the town button that starts the next main stage. It shows the current stage number and a
 * frame for difficult stages, and slides in and out along Y. A click or a PlayCurrentStageCall
 * runs one launch flow. That flow first handles a stage number above the main-stage limit with a
 * login wait and an all-clear dialog, then requires one usable heart and offers a purchase
 * otherwise. Only then does it ask the stage selection canvas to open the stage in the "Main"
 * group, and CurrentStageUpdated refreshes the label.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class PlayStageMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/PlayBtn")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/Text")]
        private Text stageText = default;
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/HardLevelFrame")]
        private RectTransform hardLevelFrame = default;

        public override MenuType MenuType => MenuType.PlayStage;
        
        [Injection] private ServerModule serverModule = default;
        [Injection] private StageProgressModule stageProgressModule = default;

        protected override bool OnSetup()
        {
            // Label and difficulty frame are filled once here; later changes arrive through
            // CurrentStageUpdated.
            UpdateVisual();
            
            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/PlayStage", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks arriving while the menu is not visible are dropped before any sound or
            // message is sent.
            if (IsVisible.Equals(false))
                yield break;
            
            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();
            new TownTutorial.TutorialEndCall().Dispatch();
            // Runs the shared launch flow inside this handler's coroutine, so the click handler
            // finishes only when the flow ends.
            yield return PlayStageImpl();
        }
        
        /// <summary>
        /// Lets other code start the same launch flow without a click, skipping the sound, the
        /// selection message and the tutorial end.
        /// </summary>
        public class PlayCurrentStageCall : MessageBase { }
        
        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(PlayCurrentStageCall call)
        {
            yield return PlayStageImpl();
        }
        
        public class CurrentStageUpdated : MessageBase { }

        [Handler]
        private void Handler(CurrentStageUpdated msg)
        {
            UpdateVisual();
        }
        
        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
        }

        protected override IEnumerator ShowAnimation()
        {
            // Slides from the hidden Y of -140 to the shown Y of 20 over 0.3 seconds, keeping X;
            // LerpUnclamped lets an easing value above 1 carry the button past 20 before it
            // settles.
            var from = RectTr.anchoredPosition.OverrideY(-140f);
            var to = RectTr.anchoredPosition.OverrideY(20f);
            var tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Snaps to the exact target, since the last loop step can stop short of rate 1.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            // Hiding is faster, 0.15 seconds, and linear, from 20 back down to -140.
            var from = RectTr.anchoredPosition.OverrideY(20f);
            var to = RectTr.anchoredPosition.OverrideY(-140f);
            var tracker = TimeTracker.Create(0.15f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private void UpdateVisual()
        {
            TextExForLocalize.SetText(stageText, SyncResources.StageNumber.ToString());

            // The difficulty frame comes from the "Main" group entry for the same stage number the
            // label shows.
            var data = GameDB.FindStage(SyncResources.StageNumber, "Main");
            hardLevelFrame.SetActive(GameDB.IsDifficultStage(data));
        }

        private IEnumerator PlayStageImpl()
        {
            // A stage number above the limit means the main stages are all cleared; the player
            // must be logged in first, and a false login result ends the flow.
            if (SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
            {
                var returnValue = ConnectionModule.WaitForLoginReturn(true);
                yield return returnValue;
                if (returnValue.Value.Equals(false))
                    yield break;
            }

            // The condition is read again after the wait instead of reusing the first result; when
            // it still holds, only the dialog is shown and no main stage opens.
            if (SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
            {
                var dialog = ClosableDialog.Show(
                    I18N.GetText("desc_levelAllClear_01"),
                    I18N.GetText("desc_levelAllClear_03") + "\n" + I18N.GetText("desc_levelAllClear_04"),
                    I18N.GetText("btn_startRunwayLevel"),
                    DialogOptions.AutoClose);
                yield return dialog.WaitForClose();
                // Confirming hands off to PlayRepeatStageMenu's own PlayCurrentStageCall, not the
                // one declared in this class.
                if (dialog.IsConfirmed)
                    new PlayRepeatStageMenu.PlayCurrentStageCall().Dispatch();
                
                yield break;
            }
            
            // One heart is the entry cost checked here; without it the player is offered a
            // purchase.
            if (Heart.CanUse(1).Equals(false))
            {
                var result = false;

                // The local function captures result so the purchase callback can report success
                // back to this coroutine, and plays the life-gained sound.
                void FuncOnSuccess()
                {
                    result = true;
                    SoundModule.PlaySound("AddLife");
                }

                yield return Heart.Buy(FuncOnSuccess);
                // If the purchase callback never ran, the flow stops without opening a stage.
                if (result.Equals(false))
                    yield break;
            }

            // Reached only when the stage is within the limit and a heart is usable or was just
            // bought.
            new StageSelectionCanvasController.OpenStageCall()
            {
                StageNumber = SyncResources.StageNumber,
                Group = "Main"
            }.Dispatch();
        }
    }
}
