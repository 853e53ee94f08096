namespace Melvezo
{
	/// DispatcherThreadPool의 작업 스레드에서 호출되는 핸들러.
	public interface IThreadedHandler
	{
		void Handle(object msg);
	}
}
