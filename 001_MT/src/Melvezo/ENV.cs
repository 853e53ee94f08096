namespace Melvezo
{
	// Conditional compilation symbols the framework reacts to.
	public static class ENV
	{
		public const string DEBUG = "DEBUG";
		public const string POOLING_OFF = "POOLING_OFF";
	}
}
