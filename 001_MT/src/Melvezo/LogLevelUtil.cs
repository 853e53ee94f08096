/*
 * Maps each LogKind to a LogLevel: Important and Warning become Warning, while Error and Exception
 * become Error.
 */
namespace Melvezo
{
	public static class LogLevelUtil
	{
		public static LogLevel ToLevel(LogKind kind)
		{
			switch (kind)
			{
				case LogKind.Important:
				case LogKind.Warning:
					return LogLevel.Warning;
				case LogKind.Error:
				case LogKind.Exception:
					return LogLevel.Error;
				// Info, Raw and any unlisted value fall back to Info.
				default:
					return LogLevel.Info;
			}
		}
	}
}
