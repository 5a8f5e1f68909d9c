// Stand-in for the Unity engine: Debug (log lines to standard output, Application's log events).
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object s_Lock = new object();
        /// <summary>
        /// This stub always gives true, while Unity gives true only in the Editor and in
        /// development builds and false in a release player.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored here, so unlike Unity no object is linked to the log
        /// entry.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            lock (s_Lock)
            {
                Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
                if (type == LogType.Exception) Console.Error.WriteLine(stackTrace);
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
