// Stand-in for the Unity engine API (not the engine): Debug and LogType; every message goes to Application.logMessageReceived.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message) => Send(LogType.Log, message);
        public static void Log(object message, Object context) => Send(LogType.Log, message);
        public static void LogWarning(object message) => Send(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Send(LogType.Warning, message);
        public static void LogError(object message) => Send(LogType.Error, message);
        public static void LogError(object message, Object context) => Send(LogType.Error, message);
        public static void LogAssertion(object message) => Send(LogType.Assert, message);

        public static void LogFormat(string format, params object[] args) => Send(LogType.Log, Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Send(LogType.Log, Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Send(LogType.Warning, Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Send(LogType.Warning, Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Send(LogType.Error, Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Send(LogType.Error, Format(format, args));

        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) { Send(LogType.Exception, "Null"); return; }
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        // Scene-view drawing: nothing to draw here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

        private static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

        // A null message prints "Null", as the engine.
        private static void Send(LogType type, object message) =>
            Application.RaiseLog(message != null ? message.ToString() : "Null", "", type);
    }
}
