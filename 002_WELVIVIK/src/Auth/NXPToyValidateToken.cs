/*
 * Declares an empty Auth class with no fields or members.
 */
namespace WELVIVIK.Auth
{
	public class NXPToyValidateToken
	{
	}
}
