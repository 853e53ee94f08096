/*
 * One row of adjustments per stage number: turns, color count, two objective counts and a
 * test-group flag.
 */
namespace MT.Common
{
    /// <summary>
    /// 스테이지 번호별 난이도 조정
    /// </summary>
    public class StageAdjustRow
    {
        public string Id;
        public int StageNumber;
        public int Turn;
        public int ColorCount;
        public int Objective1Count;
        public int Objective2Count;
        public bool TestGroup;
    }
}
