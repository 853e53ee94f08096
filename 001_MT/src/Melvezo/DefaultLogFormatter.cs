/*
 * Renders one log entry into a single string, optionally with its level and, for exceptions, its
 * stack trace on a following line.
 */
using System.Text;

namespace Melvezo
{
	// "12:34:56.789 [Warning] Channel: message" (+ stacktrace of exceptions)
	public class DefaultLogFormatter : ILogFormatter
	{
		public bool PrintLevel { get; set; }
		public bool PrintStacktraceOnException { get; set; }

		private StringBuilder buf = new StringBuilder();

		public string Print(LogEntry entry)
		{
			// One builder is reused; resetting its length drops the previous entry's text.
			buf.Length = 0;
			buf.Append(entry.Timestamp.ToString("HH:mm:ss.fff"));
			if (PrintLevel)
				buf.Append(" [").Append(entry.Level).Append(']');
			buf.Append(' ');
			// An empty channel also omits the ": " separator.
			if (!entry.Channel.IsNullOrEmpty())
				buf.Append(entry.Channel).Append(": ");
			buf.Append(entry.Message);
			if (PrintStacktraceOnException && entry.Kind == LogKind.Exception && !entry.Stacktrace.IsNullOrEmpty())
				buf.AppendLine().Append(entry.Stacktrace);
			return buf.ToString();
		}
	}
}
