/*
 * Measures elapsed time as TimeEx.RealtimeSinceStartup minus BaseTime, which is captured on
 * construction and on Reset. BeginMeasure and EndMeasure share the single static Instance, so a
 * nested measurement restarts the outer one.
 */
using System;

// 시간 측정 보조.
namespace Melvezo
{
    public class Timer
    {
        public static Timer Instance = new Timer();

        public float BaseTime;
        public float Elapsed { get { return TimeEx.RealtimeSinceStartup - this.BaseTime; } }

        public Timer()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.BaseTime = TimeEx.RealtimeSinceStartup;
        }

        public static string NowString()
        {
            var now = DateTime.Now;
            // Hour:minute:second:millisecond with four millisecond digits, e.g. 09:05:03:0042.
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D4}", now.Hour, now.Minute, now.Second, now.Millisecond);
        }

        public static void BeginMeasure()
        {
            Instance.Reset();
        }

        public static float EndMeasure()
        {
            return Instance.Elapsed;
        }
    }
}
