namespace MT.Model
{
    public class TutorialGimmickRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>메인_스테이지_넘버 - 이 스테이지를 지나면 튜토리얼을 마친 것으로 본다</summary>
		public int MainStageNumber;
        /// <summary>튜토리얼_기믹 - Stage 테이블의 TutorialGimmick</summary>
		public string TutorialGimmick;
    }
} // namespace MT.Model
