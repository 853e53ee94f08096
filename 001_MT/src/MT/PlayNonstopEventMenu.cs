/*
 * Runs the nonstop-event button in the town menu, bound to scene objects under TownMenuCanvas. It
 * fills its progress text from the data manager on setup and whenever an UpdateValueCall message
 * arrives. A click while visible plays a sound and dispatches SelectedMsg. It then either plays
 * the event stage or, if the module reports the event unavailable, shows the event-end notice for
 * the current event id. Show and Hide snap the button to y 20 or y -140, and the animated versions
 * move between those same heights.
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
    public class PlayNonstopEventMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/PlayNonstopEvent/Text")]
        private Text progressText;
        [Injection]
        private NonstopEventDataManager dataManager;
        [Injection]
        private NonstopEventModule module;

        public override MenuType MenuType => MenuType.PlayNonstopEvent;

        protected override bool OnSetup()
        {
            UpdateValue();

            return base.OnSetup();
        }

        #region Handler
        [Handler("TownMenuCanvas/PlayNonstopEvent", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible) yield break;            //안보일때 클릭예외

            SoundModule.PlaySound("ButtonClick");

            SelectedMsg.Dispatch();
            // Availability is checked at click time, not at setup, so a button left visible after
            // the event ends leads to the end notice instead of a stage.
            if (module.IsEventAvailable()) //이벤트를 플레이 할 수 있는지 확인 후
            {
                yield return module.PlayStage();
            }
            else
            {
                // 이벤트 끝났다는 창과 이벤트 정보 모두 정리해 줘야 한다.
                yield return module.NoticeEventEnd(module.CurrentEventId);
            }
        }

        public class UpdateValueCall : MessageBase
        {
            public UpdateValueCall()
            {
            }
        }

        [Handler]
        void Handler(UpdateValueCall call)
        {
            UpdateValue();
        }

        #endregion

        protected override void Show()
        {
            // y 20 is the on-screen height and y -140 the hidden height. The animations use the
            // same two values, so snapping and animating always agree.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140);
        }

        /// <summary>
        /// Rises over 0.3 seconds of frame time, using only the y of the current position and
        /// keeping its x.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-140);
            var to = RectTr.anchoredPosition.OverrideY(20);
            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // BackOut overshoots past 1 before settling, so LerpUnclamped lets the button
                // briefly rise above y 20. A clamped lerp would cut off that overshoot.
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Setting the target after the loop makes the final position exact, even when the last
            // frame's rate stopped short of 1.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20);
            var to = RectTr.anchoredPosition.OverrideY(-140);

            // Hiding is faster and linear: 0.15 seconds with no overshoot.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        void UpdateValue()
        {
            // When the event is unavailable the label keeps its previous text instead of being
            // cleared.
            if (!module.IsEventAvailable())
                return;

            progressText.SetText(dataManager.GetCurrentLevelText());
        }
    }
}
