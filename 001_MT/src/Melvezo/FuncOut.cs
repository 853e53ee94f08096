/*
 * Delegates with one to three parameters and a return value, one type for each arrangement of out
 * parameters. Overloads share a name and differ by type-parameter count.
 */
namespace Melvezo
{
	// out 인자를 가진 Func. 숫자는 out 인자의 위치 (GenericDispatcher).
	public delegate TRet FuncOut1<T1, TRet>(out T1 arg1);
	public delegate TRet FuncOut1<T1, T2, TRet>(out T1 arg1, T2 arg2);
	public delegate TRet FuncOut2<T1, T2, TRet>(T1 arg1, out T2 arg2);
	public delegate TRet FuncOut12<T1, T2, TRet>(out T1 arg1, out T2 arg2);
	public delegate TRet FuncOut1<T1, T2, T3, TRet>(out T1 arg1, T2 arg2, T3 arg3);
	public delegate TRet FuncOut2<T1, T2, T3, TRet>(T1 arg1, out T2 arg2, T3 arg3);
	public delegate TRet FuncOut3<T1, T2, T3, TRet>(T1 arg1, T2 arg2, out T3 arg3);
	public delegate TRet FuncOut12<T1, T2, T3, TRet>(out T1 arg1, out T2 arg2, T3 arg3);
	public delegate TRet FuncOut13<T1, T2, T3, TRet>(out T1 arg1, T2 arg2, out T3 arg3);
	public delegate TRet FuncOut23<T1, T2, T3, TRet>(T1 arg1, out T2 arg2, out T3 arg3);
	/// <summary>
	/// All three parameters are out, so the callee must assign each one before returning.
	/// </summary>
	public delegate TRet FuncOut123<T1, T2, T3, TRet>(out T1 arg1, out T2 arg2, out T3 arg3);
}
