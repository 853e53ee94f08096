/*
 * Runs an action once after a delay. Time is measured either by the deltas a caller passes to
 * Update(float) or by comparing a Clock.Time reading with the BaseTime captured in Reset. The two
 * Update forms track time in different fields, so a caller should drive only one of them. Executed
 * stops later calls until a Reset arms it again.
 */
using UnityEngine;
using System;

namespace Melvezo
{
    public class LingeredUpdate
    {
        public Action Action;
        public float Delay;
        public float TimeElapsed;
        public float BaseTime;
        public bool Executed = false;
        public ClockType ClockType = ClockType.UnityFrameTime;

        public LingeredUpdate() { }

        public LingeredUpdate(Action action, float delay, ClockType clockType = ClockType.UnityFrameTime)
        {
            this.Reset(action, delay, clockType);
        }

        public void Reset(Action action, float delay, ClockType clockType = ClockType.UnityFrameTime)
        {
            this.Action = action;
            this.Delay = delay;
            this.TimeElapsed = 0.0f;
            this.ClockType = clockType;
            this.BaseTime = Clock.Time(clockType);
            this.Executed = false;
        }

        //delay 만 리셋한다.
        public void Reset(float delay)
        {
            // Action and ClockType stay as set by the previous full Reset.
            this.Delay = delay;
            this.TimeElapsed = 0.0f;
            this.BaseTime = Clock.Time(this.ClockType);
            this.Executed = false;
        }

        public void Update(float delta)
        {
            if (Executed)
            {
                return;
            }
            TimeElapsed += delta;
            // A Delay of zero or less fires on the first call that runs.
            if (TimeElapsed >= Delay)
            {
                Action.Invoke();
                Executed = true;
            }
        }

        public void Update()
        {
            if (Executed)
            {
                return;
            }
            float currentTime = Clock.Time(ClockType);
            if (currentTime - BaseTime >= Delay)
            {
                Action.Invoke();
                Executed = true;
            }
        }
    }
}
