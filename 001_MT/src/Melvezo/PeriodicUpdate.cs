/*
 * Invokes an action repeatedly, once per Period. Time comes either from deltas passed to
 * Update(float) or from Clock readings against BaseTime in Update(), and a caller should use only
 * one form.
 */
using UnityEngine;
using System;

namespace Melvezo
{
    public class PeriodicUpdate
    {
        public Action Action;
        public float Period;
        public float TimeElapsed;
        public float BaseTime;
        public ClockType ClockType = ClockType.UnityFrameTime;

        public PeriodicUpdate() { }

        public PeriodicUpdate(Action action, float period, ClockType clockType = ClockType.UnityFrameTime)
        {
            this.Reset(action, period, clockType);
        }

        //매 period 마다 action을 실행한다. (gap)
        public void Reset(Action action, float period, ClockType clockType = ClockType.UnityFrameTime)
        {
            this.Action = action;
            this.Period = period;
            this.TimeElapsed = 0.0f;
            this.ClockType = clockType;
            this.BaseTime = Clock.Time(clockType);
        }

        public void Update(float delta)
        {
            TimeElapsed += delta;
            if (TimeElapsed >= Period)
            {
                // The overshoot is kept, but each call fires at most once; e.g. Period 1 and a
                // delta of 2.5 fire once and leave 1.5, so the next call fires again.
                TimeElapsed -= Period;
                Action.Invoke();
            }
        }

        public void Update()
        {
            float currentTime = Clock.Time(ClockType);
            if (currentTime - BaseTime >= Period)
            {
                // The overshoot is dropped; e.g. with Period 1 and a call at BaseTime + 1.3, the
                // next firing waits until that reading + 1.
                BaseTime = currentTime;
                Action.Invoke();
            }
        }
    }
}
