namespace Melvezo
{
	/// 성공 여부로 응답하는 요청. Success는 FlagValue에 담겨 응답과 함께 오간다.
	public abstract class SuccessRequestBase : RequestBase
	{
		public bool Success
		{
			get { return GetFlag(Flag.Success); }
			set { SetFlag(Flag.Success, value); }
		}

		/// 누군가 처리했지만 실패로 응답했는지.
		public bool IsHandledButFailed
		{
			get { return FlagHandled && !Success; }
		}

		public bool ReplyResult(bool success)
		{
			Success = success;
			return Reply();
		}
	}
}
