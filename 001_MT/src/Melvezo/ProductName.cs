/*
 * Holds the framework's name as a compile-time constant string.
 */
namespace Melvezo
{
	public static class ProductName
	{
		public const string FRAMEWORK = "Melvezo";
	}
}
