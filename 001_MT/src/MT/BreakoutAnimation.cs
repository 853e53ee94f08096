/*
 * Shakes a tile along one of three preset tremble paths while it grows slightly, then bursts it
 * larger. Start picks a preset at random. During TrembleTime it moves the offset through the
 * preset's points while scale rises linearly from 1 to TrembleScale. Over BreakoutTime it then
 * eases scale from TrembleScale to BreakoutScale on a quad-out curve.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BreakoutAnimation : TileDestroyAnimation
    {
        /// <summary>
        /// One preset holds a tremble path of offset points that starts and ends at zero, plus the
        /// duration and target scale of each of the two phases.
        /// </summary>
        protected struct BreakoutStatus
        {
            public Vector3[] Tremble;
            public float TrembleTime;
            public float TrembleScale;
            public float BreakoutTime;
            public float BreakoutScale;

            public BreakoutStatus(Vector3[] tremble, float trembleTime, float trembleScale, float breakoutTime,
                float breakoutScale)
            {
                Tremble = tremble;
                TrembleTime = trembleTime;
                TrembleScale = trembleScale;
                BreakoutTime = breakoutTime;
                BreakoutScale = breakoutScale;
            }
        }

        /// <summary>
        /// The presets have 4, 5 and 4 tremble points. Each path needs at least two points, because
        /// Start reads both the point at index and the one at index + 1.
        /// </summary>
        private static readonly BreakoutStatus[] BREAKOUT_STATUS = new BreakoutStatus[]
        {
            new BreakoutStatus(new []
            {
                new Vector3(0f, 0f), 
                new Vector3(0.2f, 0f),
                new Vector3(-0.2f, 0.1f),
                new Vector3(0, 0f), 
            }, 0.15f, 1.05f, 0.05f, 1.3f),
            new BreakoutStatus(new []
            {
                new Vector3(0f, 0f), 
                new Vector3(-0.2f, 0f),
                new Vector3(0.2f, -0.1f),
                new Vector3(-0.2f, 0.1f),
                new Vector3(0, 0f), 
            }, 0.18f, 1.07f, 0.05f, 1.4f),
            new BreakoutStatus(new []
            {
                new Vector3(0f, 0f), 
                new Vector3(0.2f, -0.1f),
                new Vector3(-0.2f, 0f),
                new Vector3(0, 0f), 
            }, 0.12f, 1.04f, 0.05f, 1.25f),
        };
        
        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            // Random.Range with int bounds excludes the upper bound, so it returns 0, 1 or 2 and
            // any preset can be picked.
            BreakoutStatus breakout = BREAKOUT_STATUS[Random.Range(0, BREAKOUT_STATUS.Length)];

            TimeTracker tracker = TimeTracker.Create(breakout.TrembleTime);
            // This is the number of segments between tremble points, for example 3 for a 4-point
            // path.
            int twinCount = breakout.Tremble.Length - 1;
            while (tracker.IsIntervalOver == false)
            {
                // The segment index comes from progress and is clamped to the last segment so that
                // index + 1 stays in range. With 3 segments, progress 0 gives 0, progress 0.1
                // gives ceil(0.3) = 1, and progress 0.5 gives ceil(1.5) = 2.
                int index = Mathf.Min((int)Mathf.Ceil(twinCount * tracker.IntervalRate01), twinCount - 1);
                // The lerp factor is the progress of the whole phase, not the progress within the
                // current segment.
                Offset = Vector3.LerpUnclamped(breakout.Tremble[index], breakout.Tremble[index + 1],
                    tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * 1f, Vector3.one * breakout.TrembleScale,
                    tracker.IntervalRate01);
                yield return WaitFor.Update();
            }

            tracker = TimeTracker.Create(breakout.BreakoutTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * breakout.TrembleScale, Vector3.one * breakout.BreakoutScale,
                    t);
                yield return WaitFor.Update();
            }
        }
    }
}
