/*
 * Fades and grows a tile in over 0.1 seconds on a back-out curve. The same eased value drives both
 * scale and alpha, and the constructor decides whether the scale flag is set.
 */
using Melvezo;
using UnityEngine;
using System.Collections;

namespace MT
{
    public class FadeInAnimation : TileDestroyAnimation
    {
        public FadeInAnimation(bool useScale)
        {
            UseScale = useScale;
        }

        public override IEnumerator Start()
        {
            UseAlpha = true;
            TimeTracker tracker = TimeTracker.Create(0.1f);
            while (tracker.IsIntervalOver == false)
            {
                // Back-out overshoots 1 before settling there, so scale and alpha briefly go above
                // 1.
                float t = Easing.BackOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
                Alpha = t;
                yield return WaitFor.Update();
            }
        }
    }
}
