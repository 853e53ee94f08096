/*
 * Reads time from several sources through one call and builds interval tracking on top of it.
 * Clock.Time maps a ClockType to a Unity time value, or to seconds since baseTime. TimeTracker
 * keeps a Clock and a BaseTime set by Reset, and its properties derive elapsed time, progress
 * through Interval and period rollover from a fresh reading on each access.
 */
using UnityEngine;
using System;

namespace Melvezo
{
    public enum ClockType
    {
        UnityRealtime,      // Time.realtimeSinceStartup
        UnityFrameTime,     // Time.time
        UnityFixedFrameTime,// Time.fixedTime
        DateTime,           // DateTime.Now
    }

    public struct Clock
    {
        // DateTime은 Ticks에 지수승을 취할 경우 오차가 심하게 발생하므로 double로 변환한다.
        private static DateTime baseTime = DateTime.Now;

        public ClockType Type;

        public Clock(ClockType type = ClockType.UnityFrameTime)
        {
            Type = type;
        }

        public float GetTime()
        {
            return Time(Type);
        }

        public static float Time(ClockType type)
        {
            switch (type)
            {
                case ClockType.UnityRealtime:
                    return TimeEx.RealtimeSinceStartup;

                case ClockType.UnityFrameTime:
                    return UnityEngine.Time.time;

                case ClockType.UnityFixedFrameTime:
                    return UnityEngine.Time.fixedTime;

                case ClockType.DateTime:
                default:
                    return ((float)(DateTime.Now - baseTime).TotalSeconds);
            }
        }
    }

    //UnityEngine.Time은 UnityEngine.Update이 호출되기 전까지 기간동안 동일하다.
    //Time.unscaledDeltaTime은 Time.realtimeSinceStartup - lastRealTimeSinceStartup 이다.
    //Time.deltaTime이고, Time.deltaTime은 Time.time - lastTimeSinceStartup 이다.
    public struct TimeTracker
    {
        /// <summary>
        /// A default Clock, such as the one in a TimeTracker made with new instead of Create, has
        /// Type UnityRealtime, the enum's zero value, not UnityFrameTime.
        /// </summary>
        public Clock Clock;

        public float BaseTime;
        public float Interval;
        public float StartDelay;

        public float CurrentTime { get { return Clock.GetTime(); } }
        /// <summary>
        /// StartDelay is subtracted and the result is clamped at zero. E.g. BaseTime 10, StartDelay
        /// 2, Interval 4 and a reading of 13 give 1 and an IntervalRate of 0.25; IsStarted turns
        /// true only after the reading passes 12.
        /// </summary>
        public float ElapsedTime { get { return Mathf.Max((Clock.GetTime() - BaseTime) - StartDelay, 0.0f); } }
        /// <summary>
        /// An Interval of 0 makes this infinite, or NaN while ElapsedTime is 0.
        /// </summary>
        public float IntervalRate { get { return ElapsedTime / Interval; } }
        public float IntervalRate01 { get { return Mathf.Clamp01(this.IntervalRate); } }
        public float InverseIntervalRate01 { get { return 1 - Mathf.Clamp01(this.ElapsedTime / Interval); } }
        public bool IsIntervalOver { get { return this.ElapsedTime >= Interval; } }
        public bool IsStarted { get { return 0 < ElapsedTime; } }
        
        /// <summary>
        /// Reading this moves BaseTime forward by one Interval when the interval is over, so it
        /// must be read on a variable, not on a copy of the struct. After a long gap it stays true
        /// on successive reads until BaseTime catches up.
        /// </summary>
        public bool IsPeriodOver
        {
            get
            {
                var over = (this.ElapsedTime >= Interval);
                if (over)
                {
                    BaseTime += this.Interval;
                }
                return (over);
            }
        }


        /// <summary>
        /// Interval defaults to 1 and StartDelay to 0. Each Create calls Reset, so BaseTime starts
        /// at the current reading.
        /// </summary>
        public static TimeTracker Create(ClockType clockType = ClockType.UnityFrameTime)
        {
            var tracker = new TimeTracker()
            {
                Clock = new Clock(clockType),
                StartDelay = 0,
                Interval = 1,
            };
            tracker.Reset();
            return tracker;
        }

        public static TimeTracker Create(float time, ClockType type = ClockType.UnityFrameTime)
        {
            var tracker = new TimeTracker()
            {
                Clock = new Clock(type),
                StartDelay = 0,
                Interval = time
            };
            tracker.Reset();
            return tracker;
        }

        public static TimeTracker Create(float startDelay, float interval, ClockType clockType = ClockType.UnityFrameTime)
        {
            var tracker = new TimeTracker()
            {
                Clock = new Clock(clockType),
                StartDelay = startDelay,
                Interval = interval
            };
            tracker.Reset();
            return tracker;
        }

        // 시작
        public void Reset()
        {
            this.BaseTime = this.Clock.GetTime();
        }

        /// <summary>
        /// StartDelay keeps its value here, and Reset() keeps both StartDelay and Interval.
        /// </summary>
        public void Reset(float interval)
        {
            this.BaseTime = this.Clock.GetTime();
            this.Interval = interval;
        }

        public void Reset(float startDelay, float interval)
        {
            this.BaseTime = this.Clock.GetTime();
            this.StartDelay = startDelay;
            this.Interval = interval;
        }
    }
}
