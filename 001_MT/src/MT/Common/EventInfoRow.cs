using System;

namespace MT.Common
{
    /// <summary>
    /// 이벤트 일정
    /// </summary>
    public class EventInfoRow
    {
        public string Id;
        public string Type;
        /// <summary>
        /// IsClockTime 이면 시계 시각, 아니면 UTC
        /// </summary>
        public DateTime Begin;
        public DateTime End;
        public bool Active;
        public bool IsClockTime;

        public DateTime UtcBegin { get { return IsClockTime ? DateTime.SpecifyKind(Begin, DateTimeKind.Local).ToUniversalTime() : Begin; } }
        public DateTime UtcEnd { get { return IsClockTime ? DateTime.SpecifyKind(End, DateTimeKind.Local).ToUniversalTime() : End; } }

        DateTime BeginAsClock { get { return IsClockTime ? Begin : DateTime.SpecifyKind(Begin, DateTimeKind.Utc).ToLocalTime(); } }
        DateTime EndAsClock { get { return IsClockTime ? End : DateTime.SpecifyKind(End, DateTimeKind.Utc).ToLocalTime(); } }

        /// <summary>
        /// 시계 시각 기준으로 종료까지 남은 시간
        /// </summary>
        public TimeSpan GetRemainTimeFromClock(DateTime clockTime)
        {
            TimeSpan remain = EndAsClock - clockTime;
            return remain < TimeSpan.Zero ? TimeSpan.Zero : remain;
        }

        /// <summary>
        /// 시계 시각이 이벤트 기간 안인지의 여부
        /// </summary>
        public bool IsUntilPeriodFromClock(DateTime clockTime)
        {
            return BeginAsClock <= clockTime && clockTime < EndAsClock;
        }
    }
}
