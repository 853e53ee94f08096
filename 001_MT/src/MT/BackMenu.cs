/*
 * Drives the back button on the town menu canvas, which appears only while its menu entity is
 * visible. A click plays a sound and, in one specific region, waits for the nonstop event module
 * to leave that region and return to the previous one; in any other region it only logs the region
 * id. Show and Hide snap the button between y 20 and y -140. ShowAnimation and HideAnimation tween
 * between the same two values frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;

namespace MT
{
    public class BackMenu : MenuEntity
    {
        [Injection] TownModule townModule;
        [Injection] NonstopEventModule nonstopEventModule;

        [SceneObject("UIRoot/TownMenuCanvas/Back")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/Back")]
        public override Button Button { get; protected set; }

        public override MenuType MenuType { get { return MenuType.Back; } }

        [Handler("TownMenuCanvas/Back", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks that arrive while the button is hidden are ignored, so no sound plays and no
            // region exit starts.
            if (false == IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            yield return ProcessButtonClicked();
        }

        protected override void Show()
        {
            // Show and Hide jump straight to the end positions that the animations below tween
            // toward: 20 when shown and -140 when hidden.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(dstY: 20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(dstY: -140);
        }

        protected override IEnumerator ShowAnimation()
        {
            // Both endpoints keep the current x and replace only y, so the horizontal layout is
            // left as it is.
            var from = RectTr.anchoredPosition.OverrideY(dstY: -140);
            var to = RectTr.anchoredPosition.OverrideY(dstY: 20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                // LerpUnclamped is required because BackOut easing goes past 1 before settling, so
                // the button briefly rises above y 20. A clamped lerp would cut off that
                // overshoot.
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            // The loop can end after a frame whose rate was still below 1, so this last assignment
            // snaps the button to the exact target.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(dstY: 20);
            var to = RectTr.anchoredPosition.OverrideY(dstY: -140);

            // Hiding takes half the show time, 0.15 s against 0.3 s, and uses linear easing, so
            // there is no overshoot.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        private IEnumerator ProcessButtonClicked()
        {
            var regionId = townModule.GetCurrentRegionId();
            // Only one region id is handled. It exits with keepExternalState false and
            // backToLastRegion true, and this coroutine finishes only after that exit does.
            switch (regionId)
            {
                case "JustinStudio":
                {
                    yield return nonstopEventModule.ExitFromEventRegion(keepExternalState: false, backToLastRegion: true);
                    break;
                }
                default:
                    Debug.Log("유효하지 않은 지역에서 Back 버튼이 클릭되었습니다. Region ID = " + regionId);
                    break;
            }
        }
    }
}
