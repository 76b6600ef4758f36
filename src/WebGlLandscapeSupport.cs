using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Shared runtime budgets for LandscapeCaveRuntime when running as WebGL build.
    ///
    /// To keep the main thread responsive, we:
    /// - Spread first-time chunk generation across frames.
    /// - Limit how many chunks are rebuilt per frame after digging.
    /// - Space out expensive work such as collider bakes and GPU grass updates.
    /// </summary>
    internal static class WebGlLandscapeSupport
    {
        /// <summary>Chunk data builds per frame during first-time async generation (WebGL only).</summary>
        public const int ChunksPerGenerateFrame = 2;

        /// <summary>Lazy chunk rebuilds per frame after digging (WebGL only).</summary>
        public const int ChunkRebuildsPerFrame = 2;

        /// <summary>Queued collider baking per frame (WebGL only).</summary>
        public const int ColliderBakesPerFrame = 1;

        /// <summary>Seconds between GPU grass update passes while digging (WebGL only).</summary>
        public const float GrassDigUpdateInterval = 0.45f;

        /// <summary>
        /// This is true only for the built browser player, never in the Editor, even when the
        /// Editor's build target is WebGL.
        /// </summary>
        public static bool IsWebGlPlayer => Application.platform == RuntimePlatform.WebGLPlayer;

        /// <summary>True when terrain should be streamed over multiple frames instead of one blocking pass.</summary>
        public static bool ShouldSpreadGeneration => IsWebGlPlayer && Application.isPlaying;

        /// <summary>
        /// Logs a diagnostic message about the Ultimate Procedural Caves (WebGL) module; does nothing on other platforms.
        ///
        /// Logs an error when compute shaders are not supported by the browser/GPU,
        /// otherwise logs a note about the applied runtime budgets.
        /// </summary>
        public static void LogStartupDiagnostics(MonoBehaviour context)
        {
            // On other platforms nothing is logged, so the warnings appear only in the browser
            // player.
            if (!IsWebGlPlayer) return;

            if (!SystemInfo.supportsComputeShaders)
            {
                Debug.LogError(
                    "Ultimate Procedural Caves: this browser/GPU does not support compute shaders, so digging and terrain generation will not work. In Unity 6 the only Web backend that runs compute shaders is WebGPU (WebGL2 cannot). Enable it in Project Settings → Player → Web → Other Settings → Graphics APIs: turn off Auto Graphics API and add/prioritise WebGPU, then open the build in a WebGPU-capable browser (e.g. recent Chrome or Edge).",
                    context);
                // This returns early, so the budget note is not also logged when compute shaders
                // are missing.
                return;
            }

            Debug.Log(
                "Ultimate Procedural Caves (WebGL): runtime budgets applied — terrain generation and digging rebuilds use asynchronous GPU readback (WebGPU has no synchronous readback) and are spread across frames, and GPU grass updates while digging are slowed. " +
                "For smoother play reduce Num Chunks / Num Points Per Axis or disable Landscape GPU Grass.",
                context);
        }
    }
}
