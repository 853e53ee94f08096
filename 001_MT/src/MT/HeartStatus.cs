/*
 * A status-bar widget that shows the heart count and refill countdown or, in infinite mode, an
 * alternate icon and the remaining infinite time. In track mode it reads Heart.CurrentState on
 * every Heart.StateUpdated; otherwise it shows a fixed state given to SetTrackMode. A click starts
 * Heart.Buy unless the widget is hidden or the town tutorial is running. The fly methods animate
 * cloned images to the heart icon and add hearts or infinite time only when each clone arrives.
 * Show and Hide slide the panel vertically between y 70 and −20.
 */
using Melvezo;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class HeartStatus : StatusEntity
    {
        /// <summary>
        /// SceneObject attributes bind these members to objects at the given hierarchy paths;
        /// clones made by FlyToIcon are parented to this canvas.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas")]
        RectTransform canvasTr;
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>
        /// RectTr and Button refer to the same HeartStatus object.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/CountText")]
        Text heartText;
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/TimeText")]
        Text remainTimeText;
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/Image")]
        RectTransform heartImageTr;
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/ImageAlter")]
        RectTransform infiniteHeartImageTr;

        public override StatusType StatusType { get { return StatusType.Heart; } }
        public bool IsTrackMode { get; private set; }

        /// <summary>
        /// The state being displayed: live data in track mode, otherwise the custom value from
        /// SetTrackMode.
        /// </summary>
        Heart.State heartState;
        public Heart.State HeartState { get { return heartState; } }

        /// <summary>
        /// One clone's flight time and the gap between consecutive clones, in seconds.
        /// </summary>
        const float HEART_FLYING_DURATION = 0.8f;
        const float HEART_FLYING_DELAY = 0.2f;

        //---------------------------------------------------------------------
        // METHOD
        //---------------------------------------------------------------------
        protected override bool OnSetup()
        {
            SetTrackMode(true);
            UpdateValue();

            return base.OnSetup();
        }

        //---------------------------------------------------------------------
        // MESSAGE HANDLERS
        //---------------------------------------------------------------------
        // > Button Event Handler
        [Melvezo.Handler("PlayerStatusCanvas/HeartStatus", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            // The click sound and SelectedMsg still go out during the tutorial, but no purchase
            // flow opens.
            if (TownTutorial.IsRunning())
                yield break;

            System.Action funcOnSuccess = () => {
                SoundModule.PlaySound("AddLife");
            };

            // Only a success callback is passed, so a failed or cancelled purchase makes no sound.
            yield return Heart.Buy(funcOnSuccess);
        }

        // > Heart Updated
        [Melvezo.Handler]
        void Handler(Heart.StateUpdated msg)
        {
            // Outside track mode the custom state is kept, but the refill countdown text still
            // reads the live Heart timer.
            UpdateValue();
        }

        //---------------------------------------------------------------------
        // FLYING
        //---------------------------------------------------------------------
        public IEnumerator FlyAndAddHeart(RectTransform targetTr, int count,
            Func<RectTransform, RectTransform, IEnumerator> customTween = null)
        {
            if (count <= 0)
                yield break;

            // Clone i starts i × 0.2 s later, and only the first one plays the AddLife sound when
            // it arrives.
            for (int i = 0; i < count; ++i)
                Melvezo.Chore.Execute(FlyAndAddHeartImpl(targetTr, i == 0,
                    i * HEART_FLYING_DELAY, customTween));

            // Waits as long as the default tween of the last clone: 0.8 + (count − 1) × 0.2 s.
            // Example: 3 hearts take 1.2 s.
            yield return Melvezo.WaitFor.Seconds(HEART_FLYING_DURATION + ((count - 1) * HEART_FLYING_DELAY));
        }

        public IEnumerator FlyAndAddInfiniteHeart(RectTransform targetTr, TimeSpan duration,
            Func<RectTransform, RectTransform, IEnumerator> customTween = null)
        {
            // Plays the sound and flies without delay; the infinite time is added only after the
            // icon arrives.
            yield return FlyToIcon(targetTr, true, 0, customTween);
            Heart.AddInifiniteTime(duration);
        }

        //---------------------------------------------------------------------
        // METHODS
        //---------------------------------------------------------------------
        public override RectTransform GetIconTransform()
        {
            return heartImageTr.RectTransform();
        }

        /// <summary>
        /// Turning track mode on replaces the default state at once with Heart.CurrentState in
        /// UpdateValue.
        /// </summary>
        public void SetTrackMode(bool isTrackMode, Heart.State customValue = default(Heart.State))
        {
            IsTrackMode = isTrackMode;
            heartState = customValue;
            UpdateValue();
        }

        protected override IEnumerator ShowAnimation()
        {
            // Keeps x and moves y from 70 to −20 over 0.3 s; BackOut overshoots slightly before
            // settling.
            var from = RectTr.anchoredPosition.OverrideY(70);
            var to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = Melvezo.TimeTracker.Create(0.3f, Melvezo.ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                
                yield return Melvezo.WaitFor.Update();
            }

            // Snaps to the exact target, since the last eased frame may stop short of it.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-20);
            var to = RectTr.anchoredPosition.OverrideY(70);

            // The hide animation is shorter and linear, reversing the show path from −20 to 70.
            var tracker = Melvezo.TimeTracker.Create(0.15f, Melvezo.ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);

                yield return Melvezo.WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private void UpdateValue()
        {
            if (IsTrackMode)
                heartState = Heart.CurrentState;

            if (heartState.InfiniteStatus)
            {
                heartImageTr.SetActive(false);
                infiniteHeartImageTr.SetActive(true);

                UpdateInfiniteHeartText();
            }
            else
            {
                heartImageTr.SetActive(true);
                infiniteHeartImageTr.SetActive(false);

                UpdateDefaultHeartText();
            }
        }

        private void UpdateInfiniteHeartText()
        {
            heartText.SetText(string.Empty);
            // The state's own end time is passed, so a custom state shows its time; a default
            // state has tick 0, which falls back to the stored end time.
            remainTimeText.SetText(Heart.GetInfiniteRemainTimeString(heartState.InfiniteEndTime.Ticks));
        }

        private void UpdateDefaultHeartText()
        {
            heartText.SetText(heartState.Count.ToString());

            // At or above max, a localized "full" label replaces the countdown.
            if (Heart.MAX_COUNT <= heartState.Count)
                remainTimeText.SetLocalizedText("desc_playerStatusHeartFull");
            else remainTimeText.SetText(Heart.GetChargeRemainTimeString());
        }

        private IEnumerator FlyAndAddHeartImpl(RectTransform targetTr, bool isSound,
            float delay = 0, Func<RectTransform, RectTransform, IEnumerator> customTween = null)
        {
            yield return FlyToIcon(targetTr, isSound, delay, customTween);

            // 충전 시도: 이상하게 보이지 않겠끔 경과된 충전 시간을 충전의 오프셋에 넣어준다.
            Heart.Charge(1, -Heart.GetChargeElapsedTime());
        }

        private IEnumerator FlyToIcon(RectTransform targetTr, bool isSound,
            float delay = 0, Func<RectTransform, RectTransform, IEnumerator> customTween = null)
        {
            if (0 < delay)
                yield return Melvezo.WaitFor.Seconds(delay);

            // The clone is parented under the status canvas but placed at the source's world
            // position.
            var cloned = UnityEngine.Object.Instantiate(targetTr, canvasTr);
            cloned.position = targetTr.position;
            cloned.SetActive(true);

            if (customTween != null)
            {
                // A custom tween receives the clone and the heart icon, and it controls both the
                // path and the duration.
                yield return customTween(cloned, heartImageTr);
            }
            else
            {
                var positionFrom = cloned.position;
                var scaleFrom = cloned.localScale;
                var sizeFrom = ((RectTransform)cloned).sizeDelta;

                var tracker = Melvezo.TimeTracker.Create(HEART_FLYING_DURATION, Melvezo.ClockType.UnityFrameTime);
                while (tracker.IsIntervalOver == false)
                {
                    // Position eases out quadratically, while scale and size change linearly.
                    var t = Easing.QuadOut(tracker.IntervalRate01);
                    // The icon's position is read every frame, so the clone follows it if it
                    // moves.
                    cloned.position = Vector3.LerpUnclamped(positionFrom, heartImageTr.position, t);

                    var t3 = Easing.Linear(tracker.IntervalRate01);
                    cloned.localScale = Vector3.LerpUnclamped(scaleFrom, heartImageTr.localScale, t3);

                    ((RectTransform)cloned).sizeDelta = Vector2.LerpUnclamped(sizeFrom,
                        ((RectTransform)heartImageTr).sizeDelta, t3);

                    yield return Melvezo.WaitFor.Update();
                }
            }

            if (isSound)
                SoundModule.PlaySound("AddLife");

            // The clone is destroyed after either tween; the charge or infinite time is added by
            // the caller after this returns.
            UnityEngine.Object.Destroy(cloned.gameObject);
        }
    }
}
