/*
 * Declares Action-style delegates with one to three parameters in which one or more parameters are
 * out. For example, ActionOut13 has its first and third parameters out.
 */
namespace Melvezo
{
	// out 인자를 가진 Action. 숫자는 out 인자의 위치 (GenericDispatcher).
	public delegate void ActionOut1<T1>(out T1 arg1);
	/// <summary>
	/// This overload of ActionOut1 has two parameters: only the first is out, and T2 is passed in.
	/// </summary>
	public delegate void ActionOut1<T1, T2>(out T1 arg1, T2 arg2);
	public delegate void ActionOut2<T1, T2>(T1 arg1, out T2 arg2);
	public delegate void ActionOut12<T1, T2>(out T1 arg1, out T2 arg2);
	public delegate void ActionOut1<T1, T2, T3>(out T1 arg1, T2 arg2, T3 arg3);
	public delegate void ActionOut2<T1, T2, T3>(T1 arg1, out T2 arg2, T3 arg3);
	public delegate void ActionOut3<T1, T2, T3>(T1 arg1, T2 arg2, out T3 arg3);
	public delegate void ActionOut12<T1, T2, T3>(out T1 arg1, out T2 arg2, T3 arg3);
	public delegate void ActionOut13<T1, T2, T3>(out T1 arg1, T2 arg2, out T3 arg3);
	public delegate void ActionOut23<T1, T2, T3>(T1 arg1, out T2 arg2, out T3 arg3);
	public delegate void ActionOut123<T1, T2, T3>(out T1 arg1, out T2 arg2, out T3 arg3);
}
