namespace Melvezo
{
	/// 요청과 응답. 요청(Request)은 [RequestHandler]들에게, 응답(Reply)은 [ReplyHandler]들과
	/// ReplyAs(없으면 요청 객체 자신)를 필터로 등록한 핸들러들에게 간다.
	/// 응답으로 채워지는 필드에는 [Reply]를 붙인다.
	public abstract class RequestBase : MessageCore
	{
		/// 응답을 받을 필터.
		public object ReplyAs;

		/// 채널이 닫혀서 응답을 못 받았는지.
		public bool ChannelClosed
		{
			get { return GetFlag(Flag.ChannelClosed); }
		}

		/// 처리한 핸들러가 있으면 true.
		public bool Request(object replyAs = null, object filter = null)
		{
			return Cord.GetCurrentDispatcher().Request(this, replyAs, filter);
		}

		public bool Reply()
		{
			return Cord.GetCurrentDispatcher().Reply(this);
		}

		public void SetChannelClosed()
		{
			SetFlag(Flag.ChannelClosed, true);
		}

		/// 요청을 새로 보낼 때 지난 응답의 결과를 지운다.
		internal void ResetResult()
		{
			SetFlag(Flag.Handled | Flag.Success | Flag.ChannelClosed, false);
		}
	}
}
