namespace MT.Common {
    /// <summary>
    /// Codes are digit strings, not numbers. Values jump from "5" to "11", so compare by exact
    /// string; as text, "11" sorts before "2".
    /// </summary>
    public static class MailContent {
        /// <summary>
        /// GM 지급
        /// </summary>
        public const string PresentFromGM = "1";

        /// <summary>
        /// 이벤트 보상
        /// </summary>
        public const string EventReward = "2";

        /// <summary>
        /// 커뮤니티 이벤트 보상
        /// </summary>
        public const string CommunityEventReward = "3";

        /// <summary>
        /// 점검 보생
        /// </summary>
        public const string MaintenanceReward = "4";

        /// <summary>
        /// 보상
        /// </summary>
        public const string Compensation = "5";

        /// <summary>
        /// 클라이언트 업데이트 보상
        /// </summary>
        public const string ClientUpdateReward = "11";

        /// <summary>
        /// 친구 연동 보상 (Facebook 요청 메일 포함)
        /// </summary>
        public const string FriendSyncReward = "12";
    }
}
