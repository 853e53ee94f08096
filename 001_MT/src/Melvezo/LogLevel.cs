/*
 * Severity levels in rising order, so an output can drop entries below a threshold.
 */
namespace Melvezo
{
	public enum LogLevel
	{
		Info,
		Warning,
		Error,
	}
}
