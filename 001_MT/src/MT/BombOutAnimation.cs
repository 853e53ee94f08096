/*
 * Plays a two-phase tile removal: over 0.3 seconds scale grows from 1 to 1.3 on a back-in curve,
 * then over another 0.3 seconds it shrinks back to 1 while alpha falls from 1 to 0 on a quad-in
 * curve.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BombOutAnimation : TileDestroyAnimation
    {
        public override System.Collections.IEnumerator Start()
        {
            UseScale = true;
            TimeTracker tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackIn(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, t);
                yield return WaitFor.Update();
            }

            // UseAlpha is set only once the grow phase has finished, so alpha is written only in
            // the shrink phase.
            UseAlpha = true;
            tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadIn(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * 1.3f, Vector3.one, t);
                Alpha = 1f - t;
                yield return WaitFor.Update();
            }
        }
    }
}
