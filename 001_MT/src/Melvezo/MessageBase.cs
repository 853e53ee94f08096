namespace Melvezo
{
	/// 파견(Dispatch)되는 메시지의 기반. 현재 Cord(메인 스레드면 GameSystem)의 파견자를 쓴다.
	///   new SomeMessage().Dispatch();
	public abstract class MessageBase : MessageCore
	{
		/// 등록된 핸들러들에게 즉시 보낸다. 처리한 핸들러가 있으면 true.
		public bool Dispatch(object filter = null)
		{
			return Cord.GetCurrentDispatcher().Dispatch(null, this, filter);
		}

		/// receiver 객체의 핸들러에게만 보낸다.
		public bool DispatchTo(object receiver, object filter = null)
		{
			return Cord.GetCurrentDispatcher().Dispatch(receiver, this, filter);
		}

		/// delay초 뒤에 보낸다.
		public void DelayedDispatch(float delay, object filter = null)
		{
			Cord.GetCurrentDelayedQueue().EnqueueDispatch(delay, null, this, filter);
		}

		/// 다음 Update에서 보낸다. 다른 스레드에서도 부를 수 있다.
		public void EnqueueDispatch(object filter = null)
		{
			Cord.GetCurrentQueue().EnqueueDispatch(null, null, this, filter);
		}
	}
}
