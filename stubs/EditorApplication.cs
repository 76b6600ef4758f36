// Stand-in for the Unity engine API (not the engine): UnityEditor.EditorApplication (Play mode, frame stepping, delayCall), PrefabUtility,
// AssetDatabase and EditorUtility (assets kept in memory by path).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    /// <summary>
    /// The editor's Play controls: isPlaying = true loads the scene into Play (Awake, OnEnable),
    /// Step() runs one frame of Time.captureDeltaTime seconds, isPlaying = false leaves Play
    /// (OnApplicationQuit, OnDisable). The stand-in's own: NewScene().
    /// </summary>
    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Exiting... before the scene's messages, Entered... after them, as the editor's Play button does.</summary>
        public static event Action<PlayModeStateChange> playModeStateChanged;

        /// <summary>Run once after the inspector is done with an edit (in the stand-in: after ApplyModifiedProperties).</summary>
        public static CallbackFunction delayCall;

        public static bool isPlaying
        {
            get => Application.IsPlayingState;
            set
            {
                if (value == Application.IsPlayingState) return;
                playModeStateChanged?.Invoke(value ? PlayModeStateChange.ExitingEditMode : PlayModeStateChange.ExitingPlayMode);
                if (value) Life.EnterPlay(); else Life.LeavePlay();
                playModeStateChanged?.Invoke(value ? PlayModeStateChange.EnteredPlayMode : PlayModeStateChange.EnteredEditMode);
            }
        }

        internal static void RunDelayCalls()
        {
            var calls = delayCall;
            delayCall = null;
            calls?.Invoke();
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

    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>Makes the object the asset at the path (named after the file), as a new project file.</summary>
        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            s_Assets[path] = asset;
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
            => s_Assets.TryGetValue(assetPath, out var asset) && asset != null ? asset as T : null;
    }

    public static class EditorUtility
    {
        /// <summary>Marks an object changed so the editor saves it; the stand-in's assets live in memory, so nothing to write.</summary>
        public static void SetDirty(Object target) { }
    }
}
