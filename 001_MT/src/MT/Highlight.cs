/*
 * Fades a highlight sprite in and out over one cell, driven by a four-state machine. Nothing hides
 * it, Show fades it in after a delay, Wait holds it, and Hide fades it out and cleans up the
 * entity. Show runs the full cycle with a timed wait and fade-out, while ShowKeep holds in Wait
 * until Stop is called. Both refuse to start unless the machine is in Nothing, and the states
 * advance only through fsm.Update, which Update calls.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class Highlight : ResettableEntity
    {
        enum State { Nothing, Show, Wait, Hide }
        FSM<State> fsm = new FSM<State>();

        const float HIGHLIGHT_ALPHA_RATIO = 0.4f;

        [PrefabPool("Stage/Highlight", "2DRoot/Background", null)]
        Transform tr;

        [PrefabPool("Stage/Highlight")]
        SpriteRenderer spriteRenderer;

        /// <summary>
        /// Logical alpha from 0 to 1, before HIGHLIGHT_ALPHA_RATIO is applied; Hide starts its fade
        /// from this value.
        /// </summary>
        float currentAlpha;

        public bool IsKeepHighlighting { get; private set; }

        public float Delay { get; private set; }
        public float ShowTime { get; private set; }
        public float WaitTime { get; private set; }
        public float HideTime { get; private set; }

        protected override bool OnSetup()
        {
            StageSortingOrderEx.SetSortingOrder(spriteRenderer, StageSortingOrder.Highlight);

            this.fsm.Setup(this, State.Nothing);

            return true;
        }

        public override void Update()
        {
            fsm.Update();
        }

        protected override void OnCleanup()
        {
            fsm.Cleanup(false);
        }

        #region FSM
        [FSM]
        void Nothing(BeginState e)
        {
            this.tr.SetActive(false);
        }

        [FSM] IEnumerator Show(Melvezo.Updating e)
        {
            this.tr.SetActive(true);

            SetAlpha(0f);

            yield return WaitFor.Seconds(Delay);

            TimeTracker tracker = TimeTracker.Create(ShowTime);
            while (!tracker.IsIntervalOver)
            {
                // ExpoOut makes the fade rise quickly and settle toward 1, and alpha is set to
                // exactly 1 after the loop.
                float t = Melvezo.Easing.ExpoOut(tracker.IntervalRate01);
                SetAlpha(t);

                yield return WaitFor.Update();
            }

            SetAlpha(1f);

            fsm.SwitchTo(State.Wait);
        }

        [FSM] IEnumerator Wait(Melvezo.Updating e)
        {
            // In keep mode no switch is requested here, so only Stop moves the highlight to Hide.
            if (!IsKeepHighlighting)
            {
                if (WaitTime > 0f)
                    yield return WaitFor.GameSeconds(WaitTime);

                fsm.SwitchTo(State.Hide);
            }
        }

        [FSM] IEnumerator Hide(Melvezo.Updating e)
        {
            float fromAlpha = Mathf.Clamp01(currentAlpha);

            // The fade length scales with the starting alpha. Example: HideTime 0.4 from alpha 0.5
            // takes 0.2 seconds, so a Stop during a partial fade-in finishes proportionally
            // sooner.
            var tracker = TimeTracker.Create(HideTime * fromAlpha);
            while (!tracker.IsIntervalOver)
            {
                float t = Melvezo.Easing.QuadOut(tracker.IntervalRate01);

                SetAlpha(fromAlpha * (1 - t));

                yield return WaitFor.Update();
            }

            SetAlpha(0);

            yield return Exitable.Cleanup(this);
        }
        #endregion


        public void ShowKeep(PointI cell, float fadeInInterval, float delay = 0)
        {
            if (fsm.CurrentState != State.Nothing)
            {
                Debug.LogWarning("Highlight is already executing...");
                return;
            }

            tr.localPosition = Coordinates.CellToWorld(cell, 0f);

            IsKeepHighlighting = true;

            // ShowKeep sets no wait or fade-out time; Stop supplies the fade-out time later.
            ShowTime = fadeInInterval;
            Delay = delay;

            fsm.SwitchTo(State.Show);
        }

        public void Show(PointI cell, float fadeInInterval, float waitInterval, float fadeOutInterval, float delay = 0)
        {
            if (fsm.CurrentState != State.Nothing)
            {
                Debug.LogWarning("Highlight is already executing...");
                return;
            }

            tr.localPosition = Coordinates.CellToWorld(cell, 0f);

            IsKeepHighlighting = false;

            ShowTime = fadeInInterval;
            WaitTime = waitInterval;
            HideTime = fadeOutInterval;
            Delay = delay;

            fsm.SwitchTo(State.Show);
        }

        public void Stop(float fadeOutInterval)
        {
            HideTime = fadeOutInterval;
            // Stop can interrupt Show or Wait, and the fade-out starts from the current alpha.
            fsm.SwitchTo(State.Hide);
        }

        void SetAlpha(float alpha)
        {
            currentAlpha = alpha;

            // The renderer gets 40 percent of the logical alpha, so a fully shown highlight has a
            // renderer alpha of 0.4.
            spriteRenderer.color = spriteRenderer.color.OverrideAlpha(alpha * HIGHLIGHT_ALPHA_RATIO);

        }
    }
}
