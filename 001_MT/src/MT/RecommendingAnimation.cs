/*
 * Nudges a tile back and forth along a hint direction until stopped, then eases it home. While
 * looping, elapsed time ping-pongs over 0–1 and drives both offset toward recommendDir and scale
 * toward 1.1. After Stop, the current offset and scale return to zero and one over 0.1 seconds.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class RecommendingAnimation : LoopAnimation
    {
        private Vector3 recommendDir;
        
        public RecommendingAnimation(Vector3 dir)
        {
            recommendDir = dir;
        }

        protected override System.Collections.IEnumerator OnStart()
        {
            UseOffset = true;
            UseScale = true;
            float startTime = Time.time;
            while (IsLooping)
            {
                float t = Time.time - startTime;
                t = Mathf.PingPong(t, 1f);
                // Cubic-in followed by back-out gives a slow start, then a quick snap that
                // overshoots the target.
                t = Easing.CubicIn(t);
                t = Easing.BackOut(t);
                Offset = Vector3.LerpUnclamped(Vector3.zero, recommendDir, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.1f, 1.1f, 1), t);
                yield return WaitFor.Update();
            }

            // Starting the return from the current pose avoids a jump when the loop ends partway
            // through a swing.
            Vector3 moveFrom = Offset;
            Vector3 scaleFrom = Scale;
            TimeTracker tracker = TimeTracker.Create(0.1f);
            
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.CircIn(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(moveFrom, Vector3.zero, t);
                Scale = Vector3.LerpUnclamped(scaleFrom, Vector3.one, t);
                yield return WaitFor.Update();
            }
        }
    }
}
