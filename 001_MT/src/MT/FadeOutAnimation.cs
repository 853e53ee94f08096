/*
 * Shrinks and fades a tile out. After an optional delay in game seconds, scale and alpha go from 1
 * to 0 over 0.3 seconds on a back-in curve.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class FadeOutAnimation : TileDestroyAnimation
    {
        private float delay;
        
        public FadeOutAnimation(bool useScale, float delay_ = 0)
        {
            UseScale = useScale;
            UseAlpha = true;
            this.delay = delay_;
        }

        public override System.Collections.IEnumerator Start()
        {
            // These values are set before the delay so the tile shows at full size and opacity
            // while it waits.
            Scale = Vector3.one;
            Alpha = 1f;
            yield return WaitFor.GameSeconds(delay);
            TimeTracker tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver == false)
            {
                // Back-in first dips below zero, so scale and alpha briefly rise above 1 before
                // falling.
                float t = Easing.BackIn(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, t);
                Alpha = 1f - t;
                yield return WaitFor.Update();
            }
        }
    }
}
