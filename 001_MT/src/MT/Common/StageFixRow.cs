namespace MT.Common
{
    /// <summary>
    /// 스테이지 파일별 목표 수정 (Id는 스테이지 파일명)
    /// </summary>
    public class StageFixRow
    {
        public string Id;
        public ObjectiveType Objective1Type;
        public int Objective1Color;
        public int Objective1Value;
        public ObjectiveType Objective2Type;
        public int Objective2Color;
        public int Objective2Value;
    }
}
