/*
 * Writes each formatted log entry to the console, skipping entries below its own OutputLevel and
 * colouring warnings dark cyan and errors and exceptions yellow.
 */
using System;

namespace Melvezo
{
	public class ConsoleLogOutput : Logger.IOutput
	{
		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		private ConsoleColor defaultFgColor;
		private ConsoleColor defaultBgColor;

		/// <summary>
		/// Console colours are captured once here, so RestoreColor returns to whatever colours were
		/// active when this output was constructed, not when an entry was logged.
		/// </summary>
		public ConsoleLogOutput()
		{
			OutputLevel = LogLevel.Info;
			// The default formatter is set to include the level, and the stack trace for exception
			// entries.
			Formatter = new DefaultLogFormatter();
			Formatter.PrintLevel = true;
			Formatter.PrintStacktraceOnException = true;

			defaultFgColor = Console.ForegroundColor;
			defaultBgColor = Console.BackgroundColor;
		}

		public void Log(LogEntry entry)
		{
			if (entry.Level < OutputLevel)
				return;

			string str = Formatter.Print(entry);
			switch (entry.Kind)
			{
				case LogKind.Info:
				case LogKind.Important:
				case LogKind.Raw:
				default:
					Console.WriteLine(str);
					break;
				case LogKind.Warning:
					SetColor(ConsoleColor.DarkCyan);
					Console.WriteLine(str);
					RestoreColor();
					break;
				case LogKind.Error:
					SetColor(ConsoleColor.Yellow);
					Console.WriteLine(str);
					RestoreColor();
					break;
				case LogKind.Exception:
					SetColor(ConsoleColor.Yellow);
					Console.WriteLine(str);
					RestoreColor();
					break;
			}
		}

		public void Cleanup()
		{
		}

		private void SetColor(ConsoleColor fgColor)
		{
			Console.ForegroundColor = fgColor;
		}

		private void SetColor(ConsoleColor fgColor, ConsoleColor bgColor)
		{
			Console.ForegroundColor = fgColor;
			Console.BackgroundColor = bgColor;
		}

		private void RestoreColor()
		{
			Console.ForegroundColor = defaultFgColor;
			Console.BackgroundColor = defaultBgColor;
		}
	}
}
