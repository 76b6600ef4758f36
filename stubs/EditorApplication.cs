// Stand-in for the Unity engine API (not the engine): UnityEditor.EditorApplication (Play mode, frame stepping) and PrefabUtility.
using System.IO;
using UnityEngine;

namespace UnityEditor
{
    /// <summary>
    /// The editor's Play controls: isPlaying = true loads the scene into Play (Awake, OnEnable),
    /// Step() runs one frame of Time.captureDeltaTime seconds, isPlaying = false leaves Play
    /// (OnApplicationQuit, OnDisable). The stand-in's own: NewScene().
    /// </summary>
    public static class EditorApplication
    {
        public static bool isPlaying
        {
            get => Application.IsPlayingState;
            set { if (value) Life.EnterPlay(); else Life.LeavePlay(); }
        }

        /// <summary>One frame: time, input, Start, Update, coroutines, LateUpdate, OnRenderObject, OnGUI, then pending destroys.</summary>
        public static void Step() => Life.Step();

        /// <summary>
        /// Stand-in's own, not the editor's: an empty scene for the next test. Leaves Play, destroys
        /// every GameObject (scene objects and prefab assets), resets Time, the input devices and
        /// the cursor. ScriptableObjects survive, as assets do.
        /// </summary>
        public static void NewScene() => Life.NewScene();
    }

    public static class PrefabUtility
    {
        /// <summary>
        /// Saves a copy of the hierarchy as a prefab asset and returns it: a GameObject kept out of
        /// the scene (no messages, no physics, not found by FindObjectsByType) until instantiated.
        /// The original is left as it is (the host may destroy it).
        /// </summary>
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath)
            => SaveAsPrefabAsset(instanceRoot, assetPath, out _);

        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath, out bool success)
        {
            var map = new System.Collections.Generic.Dictionary<Object, Object>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
            var prefab = Cloner.CloneHierarchy(instanceRoot, false, map);
            if (!string.IsNullOrEmpty(assetPath)) prefab.name = Path.GetFileNameWithoutExtension(assetPath);
            success = true;
            return prefab;
        }
    }
}
