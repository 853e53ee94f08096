/*
 * Startup callbacks: begin and end hooks, and initialization of system, environment, catalog,
 * serializer, watcher and modules.
 */
namespace Melvezo
{
	public interface IBootstrap
	{
		void BeginHook();
		void EndHook();
		void InitializeSystem();
		void InitializeEnvironment();
		void InitializeAssemblyCatalog(AssemblyCatalog catalog);
		void InitializeSerializer(MessageSerializer serializer);
		void InitializeWatcher();
		void InitializeModule();
	}
}
