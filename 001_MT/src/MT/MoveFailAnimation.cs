/*
 * Shows a blocked move. In 0.1 seconds (expo-out) the tile bumps 20% of the way toward To and
 * squashes. Over the next 0.23 seconds it springs back to rest.
 */
using Melvezo;
using UnityEngine;
using System.Collections;

namespace MT
{
    public class MoveFailAnimation : TileAnimation
    {
        public Vector3 To { get; private set; }
        public MoveFailAnimation(Vector3 to)
        {
            To = to;
        }

        public override IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            // Press is a per-axis weight of length 0.07. To = (1, 0, 0) gives (0.07, 0), and the
            // target scale becomes (0.93, 1.07, 1): narrower along the push and taller across it.
            Vector2 press = new Vector2(Mathf.Abs(To.x), Mathf.Abs(To.y)).normalized * 0.07f;
            Vector3 toScale = Vector3.one;
            toScale.x = 1f + press.y - press.x;
            toScale.y = 1f + press.x - press.y;
            TimeTracker tracker = TimeTracker.Create(0.1f);
            Vector3 to = To * 0.2f;
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.ExpoOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, to, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, toScale, t);
                yield return WaitFor.Update();
            }
            
            tracker = TimeTracker.Create(0.23f);
            while (tracker.IsIntervalOver == false)
            {
                // One minus back-out goes from 1 to 0 and briefly dips below 0, so the tile
                // overshoots rest slightly in the opposite direction before settling.
                float t = 1f - Easing.BackOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, to, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, toScale, t);
                yield return WaitFor.Update();
            }
        }
    }
}
