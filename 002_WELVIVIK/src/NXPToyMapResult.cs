/*
 * Result whose payload stays an unconverted JSON node in result, filled by NXPResultBuilder.
 */
using SimpleJSON;

namespace WELVIVIK
{
	public class NXPToyMapResult : NXPResult
	{
		public JSONNode result;
		
		public NXPToyMapResult()
		{
		}
	}
}
