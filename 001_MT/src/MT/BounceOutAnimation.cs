/*
 * Knocks a tile back and then sends it toward a target offset. For 0.5 seconds the offset eases
 * (quint-out) from zero to one unit opposite To. Then, for 1.5 seconds, it eases (expo-out) from
 * that point to To while alpha fades out on a sine-out curve.
 */
using Melvezo;
using UnityEngine;
using System.Collections;

namespace MT
{
    public class BounceOutAnimation : TileDestroyAnimation
    {
        public Vector3 To { get; private set;}

        public BounceOutAnimation(Vector3 to)
        {
            To = to;
        }

        public override IEnumerator Start()
        {
            UseOffset = true;
            TimeTracker tracker = TimeTracker.Create(0.5f);
            // The recoil is a unit vector opposite To, whatever To's length: To = (3, 0, 0) gives
            // (-1, 0, 0). A zero To normalizes to zero, so there is no recoil.
            Vector3 backOffset = -To.normalized;
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuintOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, backOffset, t);
                yield return WaitFor.Update();
            }

            UseAlpha = true;
            tracker = TimeTracker.Create(1.5f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.ExpoOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(backOffset, To, t);
                float t2 = Easing.SineOut(tracker.IntervalRate01);
                Alpha = 1f - t2;
                yield return WaitFor.Update();
            }
        }
    }
}
