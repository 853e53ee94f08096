/*
 * Plain record of daily attendance rewards: first-reward and basic-reward day numbers with their
 * timestamps, the basic reward table, and a Timestamp.
 */
using System;

namespace MT.Common
{
    /// <summary>
    /// 출석 보상 기록
    /// </summary>
    public class DailyRewardSolid
    {
        public int MaxFirstRewardDayNumberInPast;
        public int LastFirstRewardDayNumber;
        public DateTime LastFirstRewardTimestamp;
        public BasicDailyRewardTable BasicRewardTable;
        public int LastBasicRewardDayNumber;
        public DateTime LastBasicRewardTimestamp;
        public DateTime Timestamp;
    }
}
