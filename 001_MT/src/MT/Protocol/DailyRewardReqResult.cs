namespace MT.Protocol {
    /// <summary>
    /// OK is last, at 6, so check for OK explicitly, not for zero.
    /// </summary>
    public enum DailyRewardReqResult {
        None = 0,
        AlreadyRewarded, // 이미 지급받은 보상
        Finished,        // 모든 일일 보상 수령 완료
        FutureDate,      // 변조된 날짜(미래)
        PastDate,        // 변조된 날짜(과거)
        Unknown,         // 알 수 없는 오류
        OK
    }
}
