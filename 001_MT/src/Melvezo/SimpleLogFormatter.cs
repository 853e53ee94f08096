namespace Melvezo
{
	// Only the message (with its channel); Unity's console adds time and stacktrace itself.
	public class SimpleLogFormatter : ILogFormatter
	{
		public bool PrintLevel { get; set; }
		public bool PrintStacktraceOnException { get; set; }

		public string Print(LogEntry entry)
		{
			var message = entry.Channel.IsNullOrEmpty() ? entry.Message : entry.Channel + ": " + entry.Message;
			if (PrintLevel)
				message = "[" + entry.Level + "] " + message;
			if (PrintStacktraceOnException && entry.Kind == LogKind.Exception && !entry.Stacktrace.IsNullOrEmpty())
				message += "\n" + entry.Stacktrace;
			return message;
		}
	}
}
