/*
 * Empty base class with only a parameterless constructor; push policy types derive from it.
 */
namespace WELVIVIK
{
	public class NXPObject
	{
		public NXPObject()
		{
		}
	}
}
