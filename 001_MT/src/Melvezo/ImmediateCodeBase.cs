/*
 * Base with empty overridable Run and Cleanup hooks and a flag defaulting to false.
 */
namespace Melvezo
{
	public abstract class ImmediateCodeBase
	{
		// #. virtual methods
		public virtual bool CancelChoresFromPreviousAssembly { get { return false; } }
		public virtual void Run() {}
		public virtual void Cleanup() {}
	}
}
