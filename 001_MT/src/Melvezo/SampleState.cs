namespace Melvezo
{
	/// <summary>
	/// Empty marker states, each with one shared instance through Singleton.
	/// </summary>
	public class BeginState : Singleton<BeginState>
	{
	}
	
	public class Updating : Singleton<Updating>
	{
	}
	
	public class EndState : Singleton<EndState>
	{
	}
	
	public class Initializing : Singleton<Initializing>
	{
	}
}
