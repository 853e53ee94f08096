/*
 * Fades and grows a tile in over 0.5 seconds on a sine-in curve, moving scale and alpha from zero
 * to one together. The constructor sets UseAlpha.
 */
using Melvezo;
using UnityEngine;
using System.Collections;

namespace MT
{
    public class ShuffleFadeInAnimation : TileDestroyAnimation
    {
        public ShuffleFadeInAnimation()
        {
            UseAlpha = true;
        }

        public override IEnumerator Start()
        {
            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.SineIn(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
                Alpha = t;
                yield return WaitFor.Update();
            }
        }
    }
}
