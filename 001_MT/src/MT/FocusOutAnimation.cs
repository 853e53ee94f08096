/*
 * Slides a tile toward To while stretching it along the move and fading it out over 0.3 seconds.
 * When PlayFx is set, it first plays a one-shot effect at Position. Offset and scale follow a
 * cubic-out curve; alpha uses sine-out.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class FocusOutAnimation : TileDestroyAnimation
    {
        public Vector3 To { get; private set; }
        public Vector3 Position { get; private set; }

        public bool PlayFx { get; private set; }

        public FocusOutAnimation(Vector3 to, Vector3 pos, bool playFx)
        {
            To = to;
            Position = pos;
            PlayFx = playFx;
        }
        
        public override System.Collections.IEnumerator Start()
        {
            if (PlayFx)
            {
                FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Position, 0.5f, "2DRoot");
            }
            UseOffset = true;
            UseAlpha = true;
            UseScale = true;
            // These are per-axis weights of To's direction, scaled to length 0.5. To = (1, 0, 0)
            // gives press (0.5, 0); a diagonal gives about (0.354, 0.354).
            Vector2 press = new Vector2(Mathf.Abs(To.x), Mathf.Abs(To.y)).normalized * 0.5f;
            Vector3 toScale = Vector3.one;
            // The target scale stretches the dominant axis and squeezes the other: press (0.5, 0)
            // gives (1.5, 0.5, 1), and on a diagonal both axes stay at 1.
            toScale.x = 1f + press.x - press.y;
            toScale.y = 1f + press.y - press.x;
            TimeTracker tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.CubicOut(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, To, t);
                Scale = Vector3.LerpUnclamped(Vector3.one, toScale, t);
                float t2 = Easing.SineOut(tracker.IntervalRate01);
                Alpha = 1f - t2;
                yield return WaitFor.Update();
            }
        }
    }
}
