/*
 * Runs the same tremble-then-burst sequence, but with a fixed eight-point tremble path and with
 * timings and scales given to the constructor. The tremble phase steps through a new segment for
 * every 0.05 seconds of trembleTime while scale rises linearly to trembleScale. The breakout phase
 * then eases scale to breakoutScale on a quad-out curve.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BreakoutAnimation2 : TileDestroyAnimation
    {
        /// <summary>
        /// Eight points make seven segments; the segment index wraps modulo seven.
        /// </summary>
        private static readonly Vector3[] TREMBLE_OFFSET = new []
        {
            new Vector3(0f, 0f), 
            new Vector3(0.2f, 0f),
            new Vector3(-0.2f, 0.1f),
            new Vector3(0.2f, -0.1f),
            new Vector3(-0.2f, 0f),
            new Vector3(0.2f, 0.1f),
            new Vector3(-0.2f, -0.1f),
            new Vector3(0, 0f), 
        };


        private float trembleTime;
        private float trembleScale;
        private float breakoutTime;
        private float breakoutScale;

        public BreakoutAnimation2(float _trembleTime, float _trembleScale, float _breakoutTime, float _breakoutScale)
        {
            this.trembleTime = _trembleTime;
            this.trembleScale = _trembleScale;
            this.breakoutTime = _breakoutTime;
            this.breakoutScale = _breakoutScale;
        }

        public override System.Collections.IEnumerator Start()
        {
            UseOffset = true;
            UseScale = true;
            // This gives one segment per 0.05 seconds, and the cast truncates: trembleTime 0.2
            // gives 4, and 0.12 gives 2.4, which becomes 2.
            int twinCount = (int)(this.trembleTime / 0.05f);
            TimeTracker tracker = TimeTracker.Create(this.trembleTime);
            while (tracker.IsIntervalOver == false)
            {
                // The index wraps modulo 7 so that index + 1 never passes the last point. With
                // twinCount 4 and progress 0.6, ceil(2.4) = 3 and the index is 3. A twinCount
                // above 7 starts the path over from the beginning.
                int index = (int)Mathf.Ceil(twinCount * tracker.IntervalRate01) % (TREMBLE_OFFSET.Length - 1);
                Offset = Vector3.LerpUnclamped(TREMBLE_OFFSET[index], TREMBLE_OFFSET[index + 1], tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * 1f, Vector3.one * this.trembleScale, tracker.IntervalRate01);
                yield return WaitFor.Update();
            }

            tracker = TimeTracker.Create(this.breakoutTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuadOut(tracker.IntervalRate01);
                Scale = Vector3.LerpUnclamped(Vector3.one * this.trembleScale, Vector3.one * this.breakoutScale, t);
                yield return WaitFor.Update();
            }
        }
    }
}
