/*
 * One shared object instance, usable as a sentinel distinct from null.
 */
namespace Melvezo
{
	public class NullObject
	{
		public static readonly object VALUE = new object();
	}
}
