/*
 * Base for status-bar panels that slide in and out under a six-state FSM. SetVisible records the
 * wanted visibility and starts Showing or Hiding from a resting state. Each resting state checks
 * IsVisible again on entry, so a change made during an animation takes effect when that animation
 * ends. Pop and Push run a short scale bounce from Show and then return to Show. Update must run
 * every frame to advance the FSM.
 */
using Melvezo;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public abstract class StatusEntity : ResettableEntity
    {
        public enum State
        {
            Hide,
            Hiding,
            Showing,
            Show,
            Pop,
            Push,
        }

        public class Showed : MessageBase { }
        public class Hidden : MessageBase { }
        public class Selected : MessageBase { }

        public abstract RectTransform RectTr { get; protected set; }
        public abstract Button Button { get; protected set; }
        public abstract StatusType StatusType { get; }
        public bool IsVisible { get; protected set; }
        public State CurrentState { get { return Fsm.CurrentState; } }

        private bool popMore;

        public abstract RectTransform GetIconTransform();
        protected abstract IEnumerator ShowAnimation();
        protected abstract IEnumerator HideAnimation();

        protected FSM<State> Fsm = new FSM<State>();
        private Showed showedMsg = new Showed();
        private Hidden hiddenMsg = new Hidden();
        protected Selected SelectedMsg = new Selected();

        protected override bool OnSetup()
        {
            RectTr.SetActive(false);
            // The machine starts in Hide with the panel inactive, and setup reports success.
            Fsm.Setup(this, State.Hide);
            Button.enabled = true;
            return true;
        }

        public override void Update()
        {
            Fsm.Update();
        }

        protected override void OnCleanup()
        {
            RectTr.SetActive(false);
            Fsm.Cleanup();
        }

        [FSM]
        void Hide(BeginState e)
        {
            // Hidden is sent on every entry to Hide, including the first one from setup.
            hiddenMsg.Dispatch(StatusType);
            // If the panel was made visible while it was hiding, showing starts again right away.
            if (IsVisible)
                Fsm.SwitchTo(State.Showing);
        }

        [FSM]
        IEnumerator Hiding(Updating e)
        {
            yield return HideAnimation();

            RectTr.SetActive(false);
            Fsm.SwitchTo(State.Hide);
        }

        [FSM]
        IEnumerator Showing(Updating e)
        {
            // The panel is activated before the animation so the slide-in can be seen.
            RectTr.SetActive(true);
            yield return ShowAnimation();

            Fsm.SwitchTo(State.Show);
        }

        [FSM]
        void Show(BeginState e)
        {
            showedMsg.Dispatch(StatusType);
            // Mirrors Hide: a hide requested during the show animation is carried out here.
            if(false == IsVisible )
                Fsm.SwitchTo(State.Hiding);                               
        }

        [FSM]
        IEnumerator Pop(Updating e)
        {
            yield return PopAnimation(0.3f, 1.1f);
            Fsm.SwitchTo(State.Show);
        }

        [FSM]
        IEnumerator Push(Updating e)
        {
            yield return PopAnimation(0.3f, 0.9f);
            Fsm.SwitchTo(State.Show);
        }


        public void SetVisible(bool value, bool instant = false)
        {
            // Calls with an unchanged value do nothing, so a transition is never started twice.
            if (IsVisible == value)
                return;

            IsVisible = value;
            if( instant)
            {
                // Instant mode jumps straight to the resting state and skips the animation.
                // Entering that state still sends Showed or Hidden.
                var state = value ? State.Show : State.Hide;
                if (Fsm.CurrentState != state)
                {
                    Fsm.SwitchTo(state);
                    RectTr.SetActive(value);
                }
            }

            else if (value && Fsm.CurrentState == State.Hide)
                Fsm.SwitchTo(State.Showing);

            else if (!value && Fsm.CurrentState == State.Show)
                Fsm.SwitchTo(State.Hiding);
        }

        public void Pop()
        {
            if (Fsm.CurrentState == State.Show)
            {
                // popMore is cleared so a request left over from an earlier pop does not carry
                // into this one.
                popMore = false;
                Fsm.SwitchTo(State.Pop);
            }
            else if (Fsm.CurrentState == State.Pop)
            {
                // A pop during a pop does not restart the animation; it sets popMore, which
                // stretches the running animation near its peak.
                popMore = true;
            }
        }

        public void Push()
        {
            if (Fsm.CurrentState == State.Show)
            {
                popMore = false;
                Fsm.SwitchTo(State.Push);
            }
            else if (Fsm.CurrentState == State.Push)
            {
                popMore = true;
            }
        }

        IEnumerator PopAnimation(float time, float scale)
        {
            var currentScale = RectTr.localScale;
            // Pop scales toward 1.1 times the current scale and Push toward 0.9 times.
            var popScale = currentScale * scale;

            var currentTime = 0.0f;
            while (currentTime < time)
            {
                currentTime += Time.deltaTime;

                if (popMore)
                {
                    popMore = false;
                    // With time 0.3, a repeat request in the rising half jumps forward 0.1 but not
                    // past 0.15. In the falling half it moves back 0.1 but not below 0.15. Either
                    // way it lands nearer the peak.
                    if (currentTime < time * 0.5f)
                        currentTime = Mathf.Clamp(currentTime + 0.1f, 0.0f, time * 0.5f);
                    else
                        currentTime = Mathf.Max(time * 0.5f, currentTime - 0.1f);
                }

                // PingPong of progress with length 0.5 rises to 0.5 at the midpoint and falls back
                // to 0.
                var t = Mathf.PingPong(currentTime / time, 0.5f);
                t = Easing.CubicOut(t);
                RectTr.localScale = Vector3.LerpUnclamped(currentScale, popScale, t);
                yield return WaitFor.Update();
            }
            // Restores the exact starting scale after the loop ends.
            RectTr.localScale = currentScale;
        }
    }
}
