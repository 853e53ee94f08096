namespace Melvezo
{
	/// [FSM(Mode = ...)] of an Updating chore handler: the chore alone is the state's update (Sequential),
	/// or the state's plain Updating handler is called beside it every update (Concurrent).
	public enum FlowMode
	{
		Sequential,
		Concurrent,
	}
}
