/*
 * Brings a tile out of a portal over 0.5 seconds. Scale grows from zero and alpha rises from zero
 * together on a back-out curve, which overshoots full size before settling.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class PortalOutAnimation : TileDestroyAnimation
    {
        public PortalOutAnimation()
        {
        }

        public override System.Collections.IEnumerator Start()
        {
            UseScale = true;
            UseAlpha = true;
            TimeTracker tracker = TimeTracker.Create(0.5f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
                Alpha = t;
                yield return WaitFor.Update();
            }
        }
    }
}
