/*
 * Gives a tile a quick squash and pop: scale eases (quad-out) from 1 down to 0.7 in 0.05 seconds,
 * then eases (quad-in) from 0.7 up to 1.1 in 0.15 seconds, ending larger than normal size.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class CrackAnimation : TileDestroyAnimation
    {
        public override System.Collections.IEnumerator Start()
        {
            UseScale = true;
            TimeTracker tracker = TimeTracker.Create(0.05f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * 1f, Vector3.one * 0.7f, t);
                yield return WaitFor.Update();
            }

            // The second phase starts at 0.7, where the first one ends, so the scale does not jump
            // between phases.
            tracker = TimeTracker.Create(0.15f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadIn(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * 0.7f, Vector3.one * 1.1f, t);
                yield return WaitFor.Update();
            }
        }
    }
}
