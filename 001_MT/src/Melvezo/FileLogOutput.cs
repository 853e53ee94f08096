/*
 * A Logger output that writes formatted entries to a text file through one StreamWriter, opened in
 * the constructor and released by Cleanup. Register reuses any FileLogOutput already attached to
 * GameSystem.Logger, so on a second call its path and append arguments are ignored.
 */
using System.IO;

namespace Melvezo
{
	// Writes each log entry as a line of a text file.
	public class FileLogOutput : Logger.IOutput
	{
		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		private StreamWriter writer;

		public FileLogOutput(string path, bool append)
		{
			OutputLevel = LogLevel.Info;
			Formatter = new DefaultLogFormatter { PrintLevel = true, PrintStacktraceOnException = true };

			var directory = Path.GetDirectoryName(path);
			if (!directory.IsNullOrEmpty())
				Directory.CreateDirectory(directory);
			writer = new StreamWriter(path, append);
			writer.AutoFlush = true;
		}

		public static FileLogOutput Register(string path, bool append)
		{
			return GameSystem.Logger.FindOutput<FileLogOutput>()
				?? GameSystem.Logger.AddOutput(new FileLogOutput(path, append));
		}

		public void Log(LogEntry entry)
		{
			// Entries below OutputLevel (Info by default) are dropped, and so is everything after
			// Cleanup has set the writer to null.
			if (entry.Level < OutputLevel || writer == null)
				return;
			writer.WriteLine(Formatter.Print(entry));
		}

		public void Cleanup()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}
	}
}
