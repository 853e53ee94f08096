/*
 * Moves a tile from From to its place over one second on a quad-in-out curve. It spins one full
 * turn about Z and swells up to 10% larger at the midpoint.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class RelocatingAnimation : TileAnimation
    {
        private readonly float MAX_SCALE_ADD = 0.1f;

        public Vector3 From { get; private set; }
        public RelocatingAnimation(Vector3 from)
        {
            From = from;
        }

        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            UseRotation = true;
            TimeTracker tracker = TimeTracker.Create(1f);
            while(tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadInOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(From, Vector3.zero, t);
                // Ping-ponging over 0.5 and doubling maps progress to a 0-to-1-to-0 triangle that
                // peaks at 0.5. Quad-out then shapes it, so the added scale reaches 0.1 at the
                // midpoint.
                float t2 = MAX_SCALE_ADD * Easing.QuadOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2f);
                Scale = Vector3.one * (1f + t2);
                // The spin uses the eased move value, so it starts and ends slowly along with the
                // movement.
                Rotation = Quaternion.Euler(0f, 0f, t * 360);
                yield return WaitFor.Update();
            }
        }

        private float Berp(float start, float end, float value)
        {
            value = Mathf.Clamp01(value);
            value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
            return start + (end - start) * value;
        }
    }
}
