/*
 * Swings a tile about the z axis in repeated bursts. After a 0.1 game-second delay, each burst
 * lasts Length seconds and swings twice from no rotation to Angle degrees and back. It then waits
 * Interval game seconds and restarts the timer, and it keeps doing so while IsLooping stays true.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class SnoopingAnimation : LoopAnimation
    {
        public float Angle;
        public float Length;
        public float Interval;


        public SnoopingAnimation(float angle, float length, float interval)
        {
            this.Angle = angle;
            this.Length = length;
            this.Interval = interval;
        }

        protected override IEnumerator OnStart()
        {
            yield return WaitFor.GameSeconds(0.1f);

            this.UseRotation = true;
            var tracker = TimeTracker.Create(this.Length, ClockType.UnityFrameTime);

            while (this.IsLooping)
            {
                while (tracker.IsIntervalOver == false)
                {
                    var t = tracker.IntervalRate01;
                    // PingPong over 0.25, times 4, turns the burst rate into two peaks: rate 0
                    // gives 0, 0.25 gives 1, 0.5 gives 0, 0.75 gives 1 and 1 gives 0.
                    t = Mathf.PingPong(t, 0.25f) * 4;
                    t = Easing.QuadInOut(t);
                    this.Rotation = Quaternion.LerpUnclamped(Quaternion.identity, Quaternion.Euler(0, 0, this.Angle), t);

                    yield return WaitFor.Update();
                }

                yield return WaitFor.GameSeconds(this.Interval);

                tracker.Reset();
            }
        }
    }
}
