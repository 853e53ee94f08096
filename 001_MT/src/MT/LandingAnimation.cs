/*
 * Plays a short squash on landing. In 0.1 seconds (expo-out) the tile moves 20% of To and flattens
 * along the direction of motion. Over the next 0.23 seconds it springs back to rest.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class LandingAnimation : TileAnimation
    {
        public Vector3 To { get; private set; }
        public LandingAnimation(Vector3 to)
        {
            To = to;
        }
        
        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            Vector3 to = To * 0.2f;
            // Press is a per-axis weight of length 0.07. To = (0, -1, 0) gives (0, 0.07), and the
            // target scale becomes (1.07, 0.93, 1): wider and shorter.
            Vector2 press = new Vector2(Mathf.Abs(To.x), Mathf.Abs(To.y)).normalized * 0.07f;
            Vector3 toScale = Vector3.one;
            toScale.x = 1f + press.y - press.x;
            toScale.y = 1f + press.x - press.y;
            TimeTracker tracker = TimeTracker.Create(0.1f);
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
                // One minus back-out runs from 1 to 0 but dips below 0 before settling. The tile
                // therefore briefly moves and deforms slightly past rest, the opposite way, before
                // it stops.
                float t = 1f - Easing.BackOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, to, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, toScale, t);
                
                yield return WaitFor.Update();
            }
        }
    }
}
