using System;

namespace Melvezo
{
	/// <summary>
	/// Sends each log entry as a MessageLogOutput.Log message (EditorCommandClient carries it to the editor).
	/// Entries of other threads are queued to the main thread.
	/// </summary>
	public class MessageLogOutput : Logger.IOutput
	{
		[Serializable]
		public class Log : MessageBase
		{
			public LogKind Kind;
			public LogLevel Level;
			public string Channel;
			public string Message;
			public string Stacktrace;
		}

		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		public MessageLogOutput()
		{
			OutputLevel = LogLevel.Info;
		}

		public static MessageLogOutput Register()
		{
			return GameSystem.Logger.FindOrAddOutput<MessageLogOutput>();
		}

		void Logger.IOutput.Log(LogEntry entry)
		{
			if (entry.Level < OutputLevel)
				return;

			var msg = new Log
			{
				Kind = entry.Kind,
				Level = entry.Level,
				Channel = entry.Channel,
				Message = entry.Message,
				Stacktrace = entry.Stacktrace,
			};
			GameSystem.EnqueueDispatch(msg);
		}

		public void Cleanup()
		{
		}
	}
}
