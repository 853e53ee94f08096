namespace Melvezo
{
	public interface IArgCastedAction : IArgCastedActionBase
	{
		/// Invoke with casted arg.
		void Invoke(object argToCast);
	}
}
