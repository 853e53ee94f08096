/*
 * One callback, OnLateDestroyed, taking nothing and returning nothing.
 */
namespace Melvezo
{
	public interface ILateDestroyed
	{
		void OnLateDestroyed();
	}
}
