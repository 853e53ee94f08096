namespace MT.Common {
    /// <summary>
    /// mailType		integer		O		메일 종류
    /// [ 0 : 일반메일, 1 : 하트요청메일(SNS), 2 : 하트보상메일(sns), 3 : 시스템
    /// 메일(일괄), 4 : GM 메일(개별 유저 대상) ]
    /// </summary>
    public enum MailType {
        /// <summary>
        /// Position must match the mailType integers listed above: Normal is 0 and GMMail is 4.
        /// </summary>
        Normal,         // 일반 메일
        HeartAsking,    // 하트 요청
        Heart,          // 하트 보상
        SystemMail,     // 보상 지급
        GMMail,         // GM 메일
    }
}
