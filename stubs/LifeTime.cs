// Stand-in for the Unity engine API (not the engine): Time, which advances only when the host steps a frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>The frame time of every EditorApplication.Step() (the host sets it; default 1/60 s).</summary>
        public static float captureDeltaTime { get; set; } = 1f / 60f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = captureDeltaTime;
            deltaTime = captureDeltaTime * s_TimeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            realtimeSinceStartup += unscaledDeltaTime;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            captureDeltaTime = 1f / 60f;
        }
    }
}
