/*
 * Loops a horizontal squeeze until stopped. After 0.1 seconds, each round lasts Length seconds and
 * squeezes the width to 0.85 and back twice. It then waits Interval seconds, resets the tracker
 * and starts the next round.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class FlutteringAnimation : LoopAnimation
    {
        public float Length;
        public float Interval;
        
        public FlutteringAnimation(float length, float interval)
        {
            this.Length = length;
            this.Interval = interval;
        }
        
        protected override System.Collections.IEnumerator OnStart()
        {
            yield return WaitFor.GameSeconds(0.1f);
            UseScale = true;
            TimeTracker tracker = TimeTracker.Create(Length);
            // IsLooping is checked only between rounds, so a Stop takes effect after the current
            // squeeze and the wait have finished.
            while (IsLooping)
            {
                while (tracker.IsIntervalOver == false)
                {
                    float t = tracker.IntervalRate01;
                    // Ping-ponging over 0.25 and multiplying by 4 turns progress 0–1 into two
                    // up-and-down cycles: 0.25 maps to 1, 0.5 back to 0, and 0.75 to 1 again.
                    t = Mathf.PingPong(t, 0.25f) * 4f;
                    t = Easing.QuadInOut(t);
                    Scale = Vector3.LerpUnclamped(Vector3.one, new Vector3(0.85f, 1f, 1f), t);
                    yield return WaitFor.Update();
                }
                
                yield return WaitFor.GameSeconds(Interval);
                
                tracker.Reset();
            }
        }
    }
}
