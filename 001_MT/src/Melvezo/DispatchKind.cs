namespace Melvezo
{
	/// 메시지가 핸들러에 전달되는 방식. HandlerDesc와 MessageCore.Flag에 2비트로 저장된다.
	public enum DispatchKind
	{
		Dispatch = 0,
		Request = 1,
		Reply = 2,
	}
}
