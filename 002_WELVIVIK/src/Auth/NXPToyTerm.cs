/*
 * Declares an empty Auth class that holds no data and has no behavior.
 */
namespace WELVIVIK.Auth
{
	public class NXPToyTerm
	{
	}
}
