/*
 * One log record, as handed to Logger.IOutput.Log implementations.
 */
using System;

namespace Melvezo
{
	public class LogEntry
	{
		public LogKind Kind;
		public LogLevel Level;
		public LogSource Source;
		public DateTime Timestamp;
		public string Channel;
		public string Message;
		public string Stacktrace;
	}
}
