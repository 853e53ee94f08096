/*
 * Invoke forms that take one or two typed arguments first and the object to cast last.
 */
namespace Melvezo
{
	/// 마지막 인자를 형변환해서 호출.
	public interface IRearArgCastedAction<TArg1> : IArgCastedActionBase
	{
		void Invoke(TArg1 arg1, object argToCast);
	}

	public interface IRearArgCastedAction<TArg1, TArg2> : IArgCastedActionBase
	{
		void Invoke(TArg1 arg1, TArg2 arg2, object argToCast);
	}
}
