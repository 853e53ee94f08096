/*
 * Flings a tile toward To over 1.5 seconds. The offset follows a sine-in curve from zero to To,
 * scale grows from 1 to 5 on the same curve, and the tile makes two full turns about Z on a
 * quad-in curve.
 */
using Melvezo;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace MT
{
    public class FlyAwayAnimation : TileDestroyAnimation
    {
        public Vector3 To { get; private set; }

        public FlyAwayAnimation(Vector3 to)
        {
            To = to;
        }

        public override IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            UseRotation = true;
            TimeTracker tracker = TimeTracker.Create(1.5f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.SineIn(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, To, t);
                float t2 = Easing.SineIn(tracker.IntervalRate01);
                // At the end t2 is 1, which gives 1 + 4 = 5 times the size.
                Scale = Vector3.one * (1f + t2 * 4);
                float t3 = Easing.QuadIn(tracker.IntervalRate01);
                Rotation = Quaternion.Euler(0f, 0f, t3 * 720);
                yield return WaitFor.Update();
            }
        }
    }   
}
