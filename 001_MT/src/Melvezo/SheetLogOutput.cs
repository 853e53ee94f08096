using System.Collections.Generic;
using System.Net.Http;

namespace Melvezo
{
	/// <summary>
	/// Posts the warnings and errors to a web app that appends them to a sheet (form field "log").
	/// Sending failures are dropped: they can't be logged from here.
	/// </summary>
	public class SheetLogOutput : Logger.IOutput
	{
		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		private static HttpClient client = new HttpClient();
		private string url;

		public SheetLogOutput(string url_, ILogFormatter formatter)
		{
			url = url_;
			OutputLevel = LogLevel.Warning;
			Formatter = formatter ?? new DefaultLogFormatter { PrintLevel = true, PrintStacktraceOnException = true };
		}

		public static SheetLogOutput Register(string url, ILogFormatter formatter)
		{
			return GameSystem.Logger.FindOutput<SheetLogOutput>()
				?? GameSystem.Logger.AddOutput(new SheetLogOutput(url, formatter));
		}

		public void Log(LogEntry entry)
		{
			if (entry.Level < OutputLevel)
				return;

			var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "log", Formatter.Print(entry) } });
			client.PostAsync(url, form).ContinueWith(t => form.Dispose());
		}

		public void Cleanup()
		{
		}
	}
}
