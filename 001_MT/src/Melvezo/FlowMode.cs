namespace Melvezo
{
	/// [FSM(Mode = ...)]: 상태 핸들러가 다른 핸들러와 차례로(Sequential) 또는 함께(Concurrent) 흐르는지 적어 둔다.
	public enum FlowMode
	{
		Sequential,
		Concurrent,
	}
}
