/*
 * Groups request types for saving a target object and for loading.
 */
namespace Melvezo
{
	public class Persistence
	{
		public class Save : RequestBase
		{
			// #. public members
			public object Target;
		}
		
		public class Load : RequestBase
		{
		}
	}
}
