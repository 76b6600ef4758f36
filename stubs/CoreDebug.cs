// Stand-in for the Unity engine API (not the engine): Debug and LogType; every message goes to Application.logMessageReceived.

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3 }

    public static class Debug
    {
        public static void Log(object message, Object context) => Send(LogType.Log, message);
        public static void LogWarning(object message) => Send(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Send(LogType.Warning, message);
        public static void LogError(object message) => Send(LogType.Error, message);
        public static void LogError(object message, Object context) => Send(LogType.Error, message);

        // A null message prints "Null", as the engine.
        private static void Send(LogType type, object message) =>
            Application.RaiseLog(message != null ? message.ToString() : "Null", "", type);
    }
}
