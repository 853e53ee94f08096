namespace Melvezo
{
	// Called by InitialExecution before any module is registered, in FirstAwakePriority order.
	public interface IFirstAwake
	{
		int FirstAwakePriority { get; }
		void FirstAwake();
	}
}
