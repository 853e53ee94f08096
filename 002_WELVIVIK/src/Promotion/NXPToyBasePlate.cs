/*
 * Declares an empty Promotion class with no fields or members.
 */
namespace WELVIVIK.Promotion
{
	public class NXPToyBasePlate
	{
	}
}
