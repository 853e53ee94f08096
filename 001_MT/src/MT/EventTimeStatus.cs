/*
 * Status-bar entry that counts down the time left in an event. The event row arrives through a
 * SetEventInfoCall message, and the label is recomputed every frame from the injected time
 * module's clock. It slides in and out vertically like the other status entries, and any
 * SetPositionX shift is undone on cleanup.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class EventTimeStatus : StatusEntity
    {
        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus/Text")]
        private Text eventTimeText;

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTimeStatus/Image")]
        private Image eventTimeImageTr;

        public override StatusType StatusType => MT.StatusType.EventTime;

        /// <summary>
        /// Message that hands this entry the event row whose remaining time it should display.
        /// </summary>
        public class SetEventInfoCall : MessageBase
        {
            public MT.Common.EventInfoRow EventInfo;
        }

        public MT.Common.EventInfoRow EventInfo;

        private float originalPositionX;

        [Injection]
        private TimeModule timeModule;

        /// <summary>
        /// Records the starting X so OnCleanup can restore it after SetPositionX moves the entry.
        /// </summary>
        protected override bool OnSetup()
        {
            originalPositionX = this.RectTr.anchoredPosition.x;
            return base.OnSetup();
        }

        public override void Update()
        {
            // Refreshing every frame keeps the countdown current without a separate timer.
            this.UpdateValue();
            base.Update();
        }

        protected override void OnCleanup()
        {
            this.RectTr.anchoredPosition = this.RectTr.anchoredPosition.OverrideX(this.originalPositionX);
            base.OnCleanup();
        }

        [Melvezo.Handler]
        private void Handler(SetEventInfoCall call)
        {
            // Assigning a new event takes effect immediately, without waiting for the next frame.
            this.EventInfo = call.EventInfo;
            this.UpdateValue();
        }

        public void SetPositionX(float value)
        {
            this.RectTr.anchoredPosition = this.RectTr.anchoredPosition.OverrideX(value);
        }

        public override RectTransform GetIconTransform()
        {
            return this.eventTimeImageTr.RectTransform();
        }

        /// <summary>
        /// Same drop-in as the ticket status: from y = 70 to -20 over 0.3 seconds, overshooting
        /// with BackOut before snapping to the end.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(70f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20f);
            TimeTracker tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Linear 0.15 second slide from -20 back up to 70.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70f);
            TimeTracker tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        private void UpdateValue()
        {
            // With no event, or an event with an empty Id, the text is left unchanged, so it keeps
            // whatever value it last showed.
            if (this.EventInfo == null || this.EventInfo.Id.IsNullOrEmpty())
                return;

            // The remaining time is measured against the time module's ClockTime and shown in
            // short localized form.
            var remainTime = this.EventInfo.GetRemainTimeFromClock(this.timeModule.ClockTime);
            this.eventTimeText.SetLocalizedTimeSpanShort(remainTime);
        }
    }
    
}
