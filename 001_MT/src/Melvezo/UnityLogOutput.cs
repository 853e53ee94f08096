#if UNITY_EDITOR || UNITY_ANDROID || UNITY_IPHONE || UNITY_STANDALONE || UNITY_WSA || UNITY_FACEBOOK
using UnityEngine;
#endif

namespace Melvezo
{
	public class UnityLogOutput : Logger.IOutput
	{
		public LogLevel OutputLevel { get; set; }
		public ILogFormatter Formatter { get; set; }

		public UnityLogOutput()
		{
			OutputLevel = LogLevel.Info;
			Formatter = new SimpleLogFormatter();
		}

		public static UnityLogOutput Register()
		{
			return Backbone.Logger.FindOrAddOutput<UnityLogOutput>();
		}

		public void Log(LogEntry entry)
		{
			if (entry.Source == LogSource.External)
				return;

			if (entry.Level < OutputLevel)
				return;

			string str = Formatter.Print(entry);
			switch (entry.Kind)
			{
				case LogKind.Info:
				case LogKind.Important:
				case LogKind.Raw:
				default:
					Debug.Log(str);
					break;
				case LogKind.Warning:
					Debug.LogWarning(str);
					break;
				case LogKind.Error:
				case LogKind.Exception:
					Debug.LogError(str);
					break;
			}
		}

		public void Cleanup()
		{
		}
	}
}
