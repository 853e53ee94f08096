namespace Melvezo
{
	/// 자기 파견자를 가진 객체(DispatcherNodeComponent 등).
	public interface IDispatcherHolder
	{
		Dispatcher Dispatcher { get; }
	}
}
