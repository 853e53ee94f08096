using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Melvezo
{
	/// <summary>
	/// Posts the warnings and errors to a Slack channel through an incoming webhook, signed with the
	/// device's name. Sending failures are dropped: they can't be logged from here.
	/// </summary>
	public class SlackLogOutput : Logger.IOutput
	{
		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		private static HttpClient client = new HttpClient();
		private string url;
		private string channel;
		private string userName;

		public SlackLogOutput(string url_, string channel_, string userName_)
		{
			url = url_;
			channel = channel_;
			userName = userName_;
			OutputLevel = LogLevel.Warning;
			Formatter = new DefaultLogFormatter { PrintLevel = true, PrintStacktraceOnException = true };
		}

		public static SlackLogOutput Register(string url, string channel, string userName)
		{
			return GameSystem.Logger.FindOutput<SlackLogOutput>()
				?? GameSystem.Logger.AddOutput(new SlackLogOutput(url, channel, userName));
		}

		public void Log(LogEntry entry)
		{
			if (entry.Level < OutputLevel)
				return;

			var payload = JsonConvert.SerializeObject(new { channel = channel, username = userName, text = Formatter.Print(entry) });
			var content = new StringContent(payload, Encoding.UTF8, "application/json");
			client.PostAsync(url, content).ContinueWith(t => content.Dispose());
		}

		public void Cleanup()
		{
		}
	}
}
