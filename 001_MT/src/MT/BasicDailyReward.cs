/*
 * Keeps the local copy of regular daily reward state: the table, the last day number and the last
 * reward time. It is refreshed from AttendanceModule's StateUpdated messages and from successful
 * regular-reward dev time replies. It decides whether a regular claim can be made and builds that
 * claim request from the current clock.
 */
using Melvezo;
using MT.Common;
using MT.Protocol;
using System;

namespace MT
{
    public class BasicDailyReward : ResettableEntity
    {
        public BasicDailyRewardTable Table { get; private set; }
        public int LastRewardDayNumber { get; private set; }
        public DateTime LastRewardTimestamp { get; private set; }
        
        [Injection] private FirstDailyReward firstDailyReward = null;
        [Injection] private TimeModule timeModule = null;

        protected override bool OnSetup() { return true; }
        protected override void OnCleanup() { }

        /// <summary>
        /// Available only after the new-user reward is completed and stage 7 is reached, and only
        /// when the clock's calendar date is later than the last reward's date. For example, a last
        /// reward at 23:50 and a clock of 00:10 the next day makes it available.
        /// </summary>
        public bool IsAvailable()
        {
            if (firstDailyReward.IsCompleted == false)
                return false;
            if (SyncResources.StageNumber < 7)
                return false;
            return (timeModule.ClockTime.Date > LastRewardTimestamp.Date);
        }

        public BasicDailyRewardReq BuildRequest()
        {
            var req = new BasicDailyRewardReq
            {
                LocalTime = timeModule.ClockTime,
            };
            return req;
        }

        [Handler]
        private void Handler(AttendanceModule.StateUpdated msg)
        {
            Table = msg.Solid.BasicRewardTable;
            LastRewardDayNumber = msg.Solid.LastBasicRewardDayNumber;
            LastRewardTimestamp = msg.Solid.LastBasicRewardTimestamp;
        }

        [ReplyHandler]
        private void Handler(DevSetAttendanceTimeReq req)
        {
            // Dev replies for the new-user track are ignored here.
            if (req.Success == true && req.IsFirstDailyReward == false)
            {
                LastRewardTimestamp = req.Time;
                Table = req.Table;
            }
        }
    }
}
