/*
 * A module: registration and unregistering callbacks, plus Update, FixedUpdate and LastUpdate.
 */
namespace Melvezo
{
	public interface IModule
	{
		void OnRegistered();
		void OnUnregistering();
		void Update();
		void FixedUpdate();
		void LastUpdate();
	}
}
