/*
 * Invoke forms that take the object to cast first, then one or two typed arguments.
 */
namespace Melvezo
{
	/// 첫 인자를 형변환해서 호출.
	public interface IFrontArgCastedAction<TArg1> : IArgCastedActionBase
	{
		void Invoke(object argToCast, TArg1 arg1);
	}

	public interface IFrontArgCastedAction<TArg1, TArg2> : IArgCastedActionBase
	{
		void Invoke(object argToCast, TArg1 arg1, TArg2 arg2);
	}
}
