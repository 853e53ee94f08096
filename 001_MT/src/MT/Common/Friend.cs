/*
 * Holds one friend's user id, stage number, butterfly event catch count, and last heart asking and
 * sending times.
 */
using System;

namespace MT.Common
{
    /// <summary>
    /// 게임 서버에 등록된 SNS 친구
    /// </summary>
    public class Friend
    {
        public long UserId;
        public string Npsn;
        public int StageNumber;
        public string ButterflyEventId;
        public int ButterflyCatchCount;
        public DateTime LastHeartAskingTime;
        public DateTime LastHeartSendingTime;
    }
}
