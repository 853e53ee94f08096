namespace Melvezo
{
	/// 파견자 내의 핸들러 우선순위. 값이 작을수록 먼저 호출된다.
	public enum HandlerPriority
	{
		Default = 3000,
		Late = 6000,
		Last = 10000,
	}
}
