/*
 * Static front end that forwards every call to the shared Backbone.Logger, tagging each entry with
 * LogSource.LogSystem. Each severity has overloads with and without a channel, and a null channel
 * is passed when none is given. Overloads with arguments run string.Format here, before the
 * logger's level and channel filters. So formatting happens even for entries that are later
 * dropped, and a format string whose placeholders exceed its arguments throws FormatException in
 * the caller.
 */
using System;

namespace Melvezo
{
	public class LogSystem
	{
		#region Simple Log Interface

		/// <summary>
		/// Passes the text unformatted, so any braces in it are written literally.
		/// </summary>
		public static void Info(string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, null, log); }
		/// <summary>
		/// With two string arguments, C# overload resolution picks Info(channel, log) below rather
		/// than this one, because string matches better than object; the first string then becomes
		/// the channel and the second the message.
		/// </summary>
		public static void Info(string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p1)); }
		/// <summary>
		/// Likewise, three string arguments bind to Info(channel, log, p1) rather than to this
		/// overload.
		/// </summary>
		public static void Info(string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p1, p2)); }
		public static void Info(string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, null, string.Format(log, p)); }

		/// <summary>
		/// The channel selects which per-channel level in the logger filters this entry.
		/// </summary>
		public static void Info(string channel, string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, channel, log); }
		public static void Info(string channel, string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p1)); }
		public static void Info(string channel, string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p1, p2)); }
		public static void Info(string channel, string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Info, channel, string.Format(log, p)); }

		/// <summary>
		/// The Warning, Error and Important groups mirror the Info overloads, including the
		/// string-versus-object binding, and differ only in the LogKind passed, which the logger
		/// maps to a level for filtering.
		/// </summary>
		public static void Warning(string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, null, log); }
		public static void Warning(string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p1)); }
		public static void Warning(string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p1, p2)); }
		public static void Warning(string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, null, string.Format(log, p)); }

		public static void Warning(string channel, string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, channel, log); }
		public static void Warning(string channel, string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p1)); }
		public static void Warning(string channel, string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p1, p2)); }
		public static void Warning(string channel, string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Warning, channel, string.Format(log, p)); }

		/// <summary>
		/// When the console output is registered, it shows Error entries in yellow.
		/// </summary>
		public static void Error(string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, null, log); }
		public static void Error(string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p1)); }
		public static void Error(string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p1, p2)); }
		public static void Error(string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, null, string.Format(log, p)); }

		public static void Error(string channel, string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, channel, log); }
		public static void Error(string channel, string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p1)); }
		public static void Error(string channel, string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p1, p2)); }
		public static void Error(string channel, string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Error, channel, string.Format(log, p)); }

		/// <summary>
		/// Important entries get no colour of their own in the console output.
		/// </summary>
		public static void Important(string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, null, log); }
		public static void Important(string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p1)); }
		public static void Important(string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p1, p2)); }
		public static void Important(string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, null, string.Format(log, p)); }

		public static void Important(string channel, string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, channel, log); }
		public static void Important(string channel, string log, object p1) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p1)); }
		public static void Important(string channel, string log, object p1, object p2) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p1, p2)); }
		public static void Important(string channel, string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Important, channel, string.Format(log, p)); }

		/// <summary>
		/// Raw has only the single-text and params forms; calls with one or two arguments go
		/// through the params array.
		/// </summary>
		public static void Raw(string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Raw, null, log); }
		public static void Raw(string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Raw, null, string.Format(log, p)); }

		public static void Raw(string channel, string log) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Raw, channel, log); }
		public static void Raw(string channel, string log, params object[] p) { Backbone.Logger.Log(LogSource.LogSystem, LogKind.Raw, channel, string.Format(log, p)); }

		/// <summary>
		/// The logger builds the message from the exception's type name, a colon and its Message,
		/// and passes StackTrace separately; the null channel is handled like any channel-less
		/// call.
		/// </summary>
		public static void Exception(Exception e)
		{
			Backbone.Logger.Exception((string)null, e);
		}

		public static void Exception(string channel, Exception e)
		{
			Backbone.Logger.Exception(channel, e);
		}

		#endregion Simple Log Interface
	}
}
