/*
 * Result type that adds no fields or behaviour to NXPResult.
 */
namespace WELVIVIK
{
	public class NXPToyResult : NXPResult
	{
		public NXPToyResult()
		{
		}
	}
}
