/*
 * Shows a town button that moves the player to the nonstop event's region and displays the time
 * left in the event. Its visibility check also starts or stops a chore that refreshes the timer
 * text once a second. That chore runs only while the button is meant to show, the event is
 * available and the player is outside the excluded region.
 */
using System;
using System.Collections;
using Melvezo;
using Spine;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class NonstopEventMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/NonstopEvent")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEvent")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEvent/Timer/Text")]
        public Text TimeText { get; protected set; }

        [Injection]
        private NonstopEventModule nonstopEventModule;
        [Injection]
        private NonstopEventDataManager dataManager;
        [Injection]
        private TownModule townModule;

        [Managed]
        private Chore updateChore;

        public override MenuType MenuType => MenuType.NonstopEvent;

        protected override bool OnSetup()
        {
            CheckVisibleCondition = value =>
            {
                // Every visibility check first stops any running timer chore, so at most one runs
                // at a time and it never keeps running once the button is hidden.
                Smart.Cleanup(ref updateChore);

                // The button shows only when visibility is requested, the event is available and
                // the current region is not the one excluded here by id.
                if (value && nonstopEventModule.IsEventAvailable() && townModule.GetCurrentRegionId() != "JustinStudio")
                {
                    updateChore = Chore.Execute(UpdateChore);

                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }
        
        [Handler("TownMenuCanvas/NonstopEvent", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks are ignored once the event is no longer available or while the button is
            // hidden.
            if (!nonstopEventModule.IsEventAvailable())
                yield break;

            if (!IsVisible)
                yield break;
            
            SoundModule.PlaySound("ButtonClick");

            yield return nonstopEventModule.MoveToEventRegion();
        }

        protected override void Show()
        {
            // X 75 is the shown position and X -125 the hidden one, to the left; both animations
            // move between these two values.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(75f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-125f);
        }

        /// <summary>
        /// Slides in over 0.3 s with a back-out overshoot, then snaps to the exact end point.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(-125f);
            var to = RectTr.anchoredPosition.OverrideX(75f);

            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Slides out linearly over 0.15 s, then snaps to the hidden x.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(75f);
            var to = RectTr.anchoredPosition.OverrideX(-125f);

            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
        
        private IEnumerator UpdateChore()
        {
            // Redraws the remaining time as a short localized time span every second. The loop
            // ends as soon as the event stops being available, which leaves the last text in
            // place.
            while (true)
            {
                if (!nonstopEventModule.IsEventAvailable())
                    break;

                var remainTime = dataManager.GetRemainTime();
                TextExForLocalize.SetLocalizedTimeSpanShort(TimeText, remainTime);
                
                yield return WaitFor.Seconds(1f);
            }
        }
    }
}
