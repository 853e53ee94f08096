/*
 * Turns a LogEntry into text; FileLogOutput writes the result as one line.
 */
namespace Melvezo
{
	public interface ILogFormatter
	{
		bool PrintLevel { get; set; }
		bool PrintStacktraceOnException { get; set; }
		string Print(LogEntry entry);
	}
}
