namespace MT.Protocol {
    /// <summary>
    /// OK is 2 and None is 0, so test for OK explicitly rather than treating zero as success. The
    /// values are fixed by assignment.
    /// </summary>
    public enum LoginResult {
        None = 0,
        Unknown = 1,                        // 알수없는오류
        OK = 2,                             // 정상적으로 완료됨
        GameTypeInvalid = 3,                // 잘못된 game_type
        ParameterInvalid = 4,               // 잘못된 파라미터 (uuid)
        UpdateRequired = 5,                 // 업데이트 필요
        ProtocolFieldSignatureInvalid = 6,	// REST 콘트랙트 문서 기반의 프로토콜 필드 체크섬 검증 실패
        NpTokenInvalid = 7,	// 잘못된 NP 토큰
        LoginFailed = 8,    //  로그인 실패
        Maintenance = 9,             // 현재 점검중입니다.
        Blocked = 10,        // 400: 차단된 유저
        AccountSuspended = 11,        // 정지된 계정 로그인 시도
    }
}
