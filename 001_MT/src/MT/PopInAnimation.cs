/*
 * Pops a tile in over 0.3 seconds, growing scale from zero and raising alpha from zero together.
 * The back-out curve overshoots full size before settling at 1.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class PopInAnimation : TileAnimation
    {
        public PopInAnimation()
        {
        }

        public override System.Collections.IEnumerator Start()
        {
            UseScale = true;
            UseAlpha = true;
            TimeTracker tracker = TimeTracker.Create(0.3f);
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
