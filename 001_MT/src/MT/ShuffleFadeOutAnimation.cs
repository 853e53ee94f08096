/*
 * Shrinks and fades a tile out over 0.5 seconds: scale and alpha fall together from one to zero on
 * a sine-out curve.
 */
using Melvezo;
using UnityEngine;
using System.Collections;

namespace MT
{
    public class ShuffleFadeOutAnimation : TileDestroyAnimation
    {
        public ShuffleFadeOutAnimation()
        {
            UseAlpha = true;
        }

        public override IEnumerator Start()
        {
            // Scale and alpha are reset to full before the first yield, so the tile starts fully
            // visible.
            Scale = Vector3.one;
            Alpha = 1f ;
            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.SineOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one ,Vector3.zero, t);
                Alpha = 1 - t;
                yield return WaitFor.Update();
            }
        }
    }
}
