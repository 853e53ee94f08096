namespace Melvezo
{
	public enum LogSource
	{
		LogSystem,
		External,
		// Unity's own log comes in through Application.logMessageReceived: it is external, so
		// UnityLogOutput does not send it back to Unity.
		Unity = External,
	}
}
