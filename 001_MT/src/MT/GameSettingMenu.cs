/*
 * Town-menu button that, when visible and clicked, plays the click sound, dispatches the selection
 * message and sends DialogShowCall so the game-setting dialog shows. It slides vertically, with y
 * -20 as the shown position and y 140 as the hidden one. It reaches them by snapping in Show and
 * Hide, by a 0.3-second BackOut animation or by a 0.15-second linear one. SetActiveDirectly
 * switches the object on or off without moving it.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class GameSettingMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/GameSetting")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/GameSetting")]
        public override Button Button { get; protected set; }

        public override MenuType MenuType => MenuType.GameSetting;

        [Handler("TownMenuCanvas/GameSetting", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks while the menu is hidden do nothing.
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            new GameSettingDialog.DialogShowCall().Dispatch();
        }

        // 강제 비활성화
        public void SetActiveDirectly(bool status)
        {
            // Acts only while the menu counts as visible; when hidden, the call returns and leaves
            // the active state unchanged.
            if (!IsVisible)
                return;

            RectTr.SetActive(status);
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-20f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(140f);
        }

        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(140f);
            var to = RectTr.anchoredPosition.OverrideY(-20f);

            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // The last interpolation step may fall short of rate 1, so the exact target is
            // assigned after the loop.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-20f);
            var to = RectTr.anchoredPosition.OverrideY(140f);

            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                // Hiding uses linear easing, so unlike showing it never overshoots 140.
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
    }
}
