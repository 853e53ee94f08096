namespace Melvezo
{
	/// DispatchAgency에 등록된 객체의 파견 요원.
	public interface IDispatchAgent
	{
		bool IsValid { get; }
		object Raw { get; }
		bool Dispatch(MessageBase msg, object filter);
	}
}
