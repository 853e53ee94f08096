// Stand-in for UnityEngine.Debug: log lines go to the console (errors to stderr) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, object message)
        {
            // Plain logs and warnings carry an empty stack trace here, also to logMessageReceived,
            // while Unity by default records a script stack trace for them too.
            var trace = type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, false).ToString();
            Write(type, message == null ? "Null" : message.ToString(), trace);
        }

        static void Write(LogType type, string text, string trace)
        {
            if (type == LogType.Log || type == LogType.Warning)
                Console.Out.WriteLine(text);
            else
                Console.Error.WriteLine(type == LogType.Exception ? text + "\n" + trace : text);
            Application.RaiseLog(text, trace, type);
        }
    }
}
