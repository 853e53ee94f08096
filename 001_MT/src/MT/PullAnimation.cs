/*
 * Pulls a tile toward To by Distance over Duration seconds, tilting and enlarging it as it goes.
 * Each channel's progress is shaped by its own curve from a TileAnimationData asset. The static
 * constructor loads that asset once from Resources, and every instance shares it.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class PullAnimation : TileAnimation
    {
        private static TileAnimationData data;

        static PullAnimation()
        {
            data = Resources.Load<TileAnimationData>("Tile/AnimationData/PullAnimationData");
        }

        public PullAnimation(Vector3 to, float distance, float duration)
        {
            To = to;
            Distance = distance;
            Duration = duration;
        }

        public Vector3 To { get; private set; }

        public float Distance { get; private set; }

        public float Duration { get; private set; }

        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseRotation = true;
            UseScale = true;
            // Only To's direction is used; Distance replaces its length.
            Vector3 to = To.normalized * Distance;
            // The tilt depends on the leftward part of the direction. A pull straight left with
            // Distance 1 gives 50 degrees, straight right gives -50, and a vertical pull gives
            // none.
            Vector3 toEuler = new Vector3(0, 0, Vector3.Dot(Vector3.left, To.normalized) * 50 * Distance);
            // The target scale grows with Distance: Distance 0.5 gives 1.3.
            Vector3 toScale = Vector3.one * (1f + 0.6f * Distance);
            TimeTracker tracker = TimeTracker.Create(Duration);
            while (tracker.IsIntervalOver == false)
            {
                // The curve values are used as lerp factors, so values above 1 overshoot the
                // targets.
                float t = data.OffsetCurve.Evaluate(tracker.IntervalRate01);
                Offset = Vector3.LerpUnclamped(Vector3.zero, to, t);
                t = data.RotationCurve.Evaluate(tracker.IntervalRate01);
                EulerRotation = Vector3.LerpUnclamped(Vector3.zero, toEuler, t);
                t = data.ScaleCurve.Evaluate(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one, toScale, t);
                yield return WaitFor.Update();
            }
        }
    }
}
