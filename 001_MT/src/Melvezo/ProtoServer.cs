/*
 * Initializes the persistence system with a default setting, whose key seed is zero.
 */
namespace Melvezo
{
	public class ProtoServer
	{
		// #. public static methods
		public static void InitializePersistencySystem()
		{
			var setting = new PersistenceSystem.Setting();
			PersistenceSystem.Initialize(setting);
		}
	}
}
