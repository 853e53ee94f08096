namespace Melvezo
{
	public interface IArgCastedFunc<TRet> : IArgCastedActionBase
	{
		/// Invoke with casted arg.
		TRet Invoke(object argToCast);
	}
}
