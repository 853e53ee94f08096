namespace MT
{
	/// <summary>
	/// 셀 하나의 힌트 정보: 네 방향으로 바꿨을 때의 매치 결과 (<see cref="Adviser"/>)
	/// </summary>
	public struct AdviseInfo
	{
		public bool				IsBomb;
		public MatchTestResult	Top;
		public MatchTestResult	Right;
		public MatchTestResult	Bottom;
		public MatchTestResult	Left;
	}
}
