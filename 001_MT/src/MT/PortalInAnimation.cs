/*
 * Pulls a tile into a portal over 0.2 seconds: it moves toward Dir while shrinking to zero and
 * fading out, all on one back-in curve.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class PortalInAnimation : TileDestroyAnimation
    {
        public Vector3 Dir;
        public PortalInAnimation(PointI dir)
        {
            // The cell direction is converted with Coordinates.CellToWorld and scaled to 80%.
            this.Dir = Coordinates.CellToWorld(dir) * 0.8f;
        }

        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            UseAlpha = true;
            TimeTracker tracker = TimeTracker.Create(0.2f);
            while (tracker.IsIntervalOver == false)
            {
                // Back-in dips below zero first, so the tile briefly backs away from Dir and grows
                // slightly before it is drawn in.
                float t = Easing.BackIn(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, Dir, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, t);
                Alpha = 1 - t;
                yield return WaitFor.Update();
            }
        }
    }
}
