namespace Melvezo
{
	// Modules installed by the framework itself; they stay until GameSystem.Cleanup().
	public interface ISystemModule
	{
	}
}
