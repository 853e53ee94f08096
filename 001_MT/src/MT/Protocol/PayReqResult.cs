namespace MT.Protocol {
    /// <summary>
    /// OK is 7; every other value, including None, is not OK.
    /// </summary>
    public enum PayReqResult
    {
        None = 0,
        NoPrivilege = 1,   // 해당 조건 체크 필요(스테이지 언락이 필요한 등등)
        NoSuchItem = 2,    // 없음 상품 구매 시도
        InvalidParameter = 3,    // 잘못된 파라미터
        StampInvalid = 4,    // 단축키 확인 용 해시 코드가 불일치
        Duplicated = 5,    // 중복 요청
        Unknown = 6,    // 알수없는 오류
        OK = 7    // 정상완료
    }
}
