namespace Melvezo
{
	// What the framework needs before and after everything else: the logger.
	public static class Backbone
	{
		public static Logger Logger = new Logger();

		public static void Initialize()
		{
			Logger.Initialize();
		}

		public static void Cleanup()
		{
			Logger.Cleanup();
		}
	}
}
