// Stand-in for the Unity engine API (not the engine): Application, RuntimePlatform, Screen and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        // Play state; set by the stand-in's EditorApplication.isPlaying.
        internal static bool IsPlayingState;

        public static bool isPlaying => IsPlayingState;

        // Stand-in's own: settable by a host (the engine's is read-only). Default: the Linux editor.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxEditor;

        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");

        // Stand-in's own setter: a host points it at a folder of its choice. The folder exists once read.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set => _persistentDataPath = value;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
    }

    public static class SystemInfo
    {
        // Stand-in's own setter: this stand-in runs no compute shaders, so false unless a host says otherwise.
        public static bool supportsComputeShaders { get; set; }
    }
}
