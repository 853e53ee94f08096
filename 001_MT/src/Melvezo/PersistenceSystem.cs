/*
 * Static switch that seeds the shared key generator once and tracks whether persistence is
 * initialized.
 */
namespace Melvezo
{
	public class PersistenceSystem
	{
		// #. public static methods
		public static bool IsInitialized { get; private set; } = false;
		
		public static bool Initialize(Setting setting)
		{
			// A second call returns false and leaves the existing seed untouched.
			if(IsInitialized)
				return false;
				
			KeyGen.SetSeed( setting.KeySeed );

			IsInitialized = true;
			return true;
		}
		
		public static bool RequestTerminate()
		{
			if(!IsInitialized)
				return false;

			return true;
		}
		
		public static void Terminate()
		{
			if(!RequestTerminate())
				return;

			float beginTime = TimeEx.RealtimeSinceStartup;
			Cleanup();
			// Cleanup clears the flag just before this loop, so it only spins if the flag is set
			// true again in the meantime.
			while(IsInitialized)
			{
				System.Threading.Thread.Sleep(0);
			}
		}
		
		private static void Cleanup()
		{
			IsInitialized = false;
		}

		// #. public members
		public static IdKeyGenerator KeyGen = new IdKeyGenerator();
		
		public class Setting {
			public long KeySeed;
		}

		public class TerminateCall : MessageBase { }
	}
}
