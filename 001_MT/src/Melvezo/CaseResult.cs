namespace Melvezo
{
    /// <summary>
    /// 여러 조건을 비교한 결과가 어떠한지 간편하게 확인할 수 있게 하는 기능
    /// </summary>
    public struct CaseResult
    {
        // 전체 조건의 개수
        public int CaseCount;

        // 참으로 판정된 개수
        public int TrueCount;

        /// <summary>
        /// 케이스 카운트와 트루 카운트를 0으로 리셋한다
        /// </summary>
        public void Reset()
        {
            // With both counts at zero, IsAllTrue and HasAnyTrue are false, while
            // NoCaseOrIsAllTrue and NoCaseOrHasAnyTrue are true.
            CaseCount = 0;
            TrueCount = 0;
        }

        /// <summary>
        /// 여러 케이스 중 하나의 결과를 설정한다
        /// </summary>
        /// <param name="isTrue">조건에 대한 비교 결과</param>
        public void Case(bool isTrue)
        {
            // CaseResult is a struct, so calling Case on a copy leaves the original counts
            // unchanged.
            ++CaseCount;
            if (isTrue)
            {
                ++TrueCount;
            }
        }

        /// <summary>
        /// 등록된 케이스 중 하나 이상이 참인지 확인한다
        /// 케이스가 전혀 없어도 항상 거짓을 리턴한다
        /// </summary>
        public bool HasAnyTrue() => 0 < TrueCount;

        /// <summary>
        /// 케이스가 전혀 없거나 하나 이상이 참인지 확인한다
        /// </summary>
        public bool NoCaseOrHasAnyTrue() => CaseCount == 0 || 0 < TrueCount;

        /// <summary>
        /// 모든 케이스가 참인지 비교한다
        /// 케이스가 전혀 없으면 거짓이다
        /// </summary>
        public bool IsAllTrue() => (0 < TrueCount && TrueCount == CaseCount);

        /// <summary>
        /// 모든 케이스가 참이거나 케이스가 없는지 비교한다
        /// </summary>
        public bool NoCaseOrIsAllTrue() => (TrueCount == CaseCount);

        /// <summary>
        /// trueCount가 1인지 비교한다
        /// </summary>
        public bool HasOnlyOneTrue() => (TrueCount == 1);
    }
}
