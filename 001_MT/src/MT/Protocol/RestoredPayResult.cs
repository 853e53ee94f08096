namespace MT.Protocol {
    /// <summary>
    /// OK, OKWithNoService and PartialOK are 4 to 6; checking only for OK misses the other two.
    /// </summary>
    public enum RestoredPayResult {
        None = 0,
        StampServerCommFailed = 1,  // 단축키 확인 서버 연동 실패
        Duplicated = 2,  // 중복 적립 시도
        Unknown = 3,  // 알수없는 오류
        OK = 4,  // 정상완료
        OKWithNoService = 5,  // 정상 완료지만, 상품 지급 처리가 되지 않음
        PartialOK = 6 // 부분 적립 성공
    }
}
