namespace Melvezo
{
	// Names of the methods the framework looks up by reflection.
	public static class MethodName
	{
		public const string Initialize = "Initialize";
	}
}
