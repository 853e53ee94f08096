namespace Melvezo
{
	/// 성공 여부를 실어 보내는 메시지. Success는 FlagValue에 담긴다.
	public abstract class SuccessMessageBase : MessageBase
	{
		public bool Success
		{
			get { return GetFlag(Flag.Success); }
			set { SetFlag(Flag.Success, value); }
		}

		public bool DispatchResult(bool success, object filter = null)
		{
			Success = success;
			return Dispatch(filter);
		}
	}
}
