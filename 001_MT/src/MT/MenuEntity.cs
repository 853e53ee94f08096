/*
 * Abstract menu button whose visibility comes from votes stored per tag, and whose on-screen state
 * follows a four-state FSM: Hide, Showing, Show and Hiding. SetVisible and SetEnable store a vote
 * and recompute the result. RefreshVisible then either starts the show or hide animation or jumps
 * straight to the end state. The Hide and Show begin handlers dispatch Hidden or Showed with the
 * MenuType and then check IsVisible again, so a change made while an animation runs is applied
 * once it ends. Cleanup clears every vote and resets IsVisible to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public abstract class MenuEntity : ResettableEntity
    {
        public enum State
        {
            Hide,
            Hiding,
            Showing,
            Show,
        }

        public class Showed : MessageBase { }
        public class Hidden : MessageBase { }
        public class Selected : MessageBase { }

        public abstract RectTransform RectTr { get; protected set; }
        public abstract Button Button { get; protected set; }
        public abstract MenuType MenuType { get; }
        public bool IsVisible { get; protected set; }
        public State CurrentState { get { return Fsm.CurrentState; } }

        /// <summary>
        /// Optional final say on visibility: it receives the combined tag vote and returns the
        /// value actually used.
        /// </summary>
        protected Func<bool, bool> CheckVisibleCondition;
        protected FSM<State> Fsm = new FSM<State>();
        protected Selected SelectedMsg = new Selected();
        private Showed showedMsg = new Showed();
        private Hidden hiddenMsg = new Hidden();

        /// <summary>
        /// Keyed by caller tag, so a later call with the same tag replaces that tag's earlier vote.
        /// </summary>
        private Dictionary<string, bool> visibles = new Dictionary<string, bool>();
        private Dictionary<string, bool> forcedVisibles = new Dictionary<string, bool>();
        private Dictionary<string, bool> enables = new Dictionary<string, bool>();
        private Dictionary<string, bool> forcedEnables = new Dictionary<string, bool>();

        protected abstract void Show();
        protected abstract void Hide();
        protected abstract IEnumerator ShowAnimation();
        protected abstract IEnumerator HideAnimation();

        protected virtual void OnRefreshVisible() { }
        protected virtual void OnRefreshEnable() { }

        protected override bool OnSetup()
        {
            Hide();
            Button.enabled = true;
            Fsm.Setup(this, State.Hide);
            return true;
        }

        public override void Update()
        {
            Fsm.Update();
        }

        protected override void OnCleanup()
        {
            Fsm.Cleanup();
            visibles.Clear();
            forcedVisibles.Clear();
            enables.Clear();
            forcedEnables.Clear();
            IsVisible = false;
        }

        [FSM]
        void Hide(BeginState e)
        {
            hiddenMsg.Dispatch(MenuType);
            // Runs when the FSM starts or the hide animation ends. If the menu became visible in
            // the meantime, for example through SetVisible before setup or during Hiding, it goes
            // straight on to Showing.
            if (IsVisible)
                Fsm.SwitchTo(State.Showing);
        }

        [FSM]
        IEnumerator Hiding(Updating e)
        {
            yield return HideAnimation();
            Fsm.SwitchTo(State.Hide);
        }

        [FSM]
        IEnumerator Showing(Updating e)
        {
            yield return ShowAnimation();
            Fsm.SwitchTo(State.Show);
        }

        [FSM]
        void Show(BeginState e)
        {
            showedMsg.Dispatch(MenuType);
            // Mirror of the Hide check: a menu hidden during Showing lands here with IsVisible
            // false and starts Hiding at once.
            if (false == IsVisible)
                Fsm.SwitchTo(State.Hiding);
        }

        public State GetCurrentState()
        {
            return Fsm.CurrentState;
        }

        public void SetVisible(string tag, bool value, bool forced = false, bool isInstant = false)
        {
            visibles[tag] = value;
            forcedVisibles[tag] = forced;
            RefreshVisible(isInstant);
        }

        public void SetEnable(string tag, bool value, bool forced = false)
        {
            enables[tag] = value;
            forcedEnables[tag] = forced;
            RefreshEnable();
        }

        // 보이기 상태가 바뀌었으면 true
        public bool RefreshVisible(bool instant = false)
        {
            // Visible when any tag was set with forced true, or when no tag votes false; with no
            // votes at all the result is true. Example: a=true and b=false with nothing forced
            // gives false, and adding c with forced=true makes it true.
            var value = forcedVisibles.ContainsValue(true) || false == visibles.ContainsValue(false);
            if (CheckVisibleCondition != null)
                value = CheckVisibleCondition(value);

            // An unchanged result returns false without touching the FSM or calling
            // OnRefreshVisible.
            if (IsVisible == value)
                return false;

            IsVisible = value;
            // Before the FSM is set up, only IsVisible is stored; the Hide begin handler picks it
            // up later.
            if (Fsm.IsInitialized)
            {
                if (instant)
                {
                    var state = value ? State.Show : State.Hide;
                    if (Fsm.CurrentState != state)
                    {
                        // Instant changes call the abstract Show or Hide to set the final look
                        // directly, then switch to the end state with no animation.
                        if (value)
                            Show();
                        else
                            Hide();
                        Fsm.SwitchTo(state);
                    }
                }
                else if (value && Fsm.CurrentState == State.Hide)
                    Fsm.SwitchTo(State.Showing);
                else if (!value && Fsm.CurrentState == State.Show)
                    Fsm.SwitchTo(State.Hiding);
            }

            OnRefreshVisible();
            return true;
        }

        public void RefreshEnable()
        {
            // Same rule as visibility: enabled if any tag forced it, or if no tag votes false.
            Button.enabled = forcedEnables.ContainsValue(true) || false == enables.ContainsValue(false);
            OnRefreshEnable();
        }

        public void PrintCurrentState()
        {
            Debug.LogFormat("{0}: State = {1}, Visible = {2}, Enable = {3}", MenuType, Fsm.CurrentState, IsVisible, Button.enabled);
        }
    }
}
