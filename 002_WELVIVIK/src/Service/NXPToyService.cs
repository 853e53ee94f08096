/*
 * Empty class that declares no members.
 */
namespace WELVIVIK.Service
{
	public class NXPToyService
	{
	}
}
