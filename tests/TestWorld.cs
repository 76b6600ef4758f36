using System;
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UltimateProceduralCaves.Tests
{
    /// <summary>
    /// Shared set-up: an empty scene and save folder, a world added as in the editor (its Reset brings
    /// the rest) with small settings, then Play and frames.
    /// </summary>
    public static class TestWorld
    {
        /// <summary>A 2×2×2 world of 16 m chunks at 1 m cells, not yet playing. keepSaves keeps the save folder and scene name.</summary>
        public static ProceduralWorldGenerator Create(bool keepSaves = false)
        {
            EditorApplication.NewScene();
            if (!keepSaves)
            {
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "upc-tests", Guid.NewGuid().ToString("N"));
                SceneManager.ActiveSceneName = Guid.NewGuid().ToString("N");   // its own Saved Digging asset too
            }
            var world = new GameObject("World").AddComponent<ProceduralWorldGenerator>();
            Set(world.MeshGenerator, "numChunks", new Vector3Int(2, 2, 2));
            Set(world.MeshGenerator, "boundsSize", 16f);
            Set(world.MeshGenerator, "numPointsPerAxis", 17);
            return world;
        }

        /// <summary>Sets a private [SerializeField] field as the inspector does.</summary>
        public static void Set(UnityEngine.Object target, string field, object value)
        {
            var so = new SerializedObject(target);
            so.FindProperty(field).boxedValue = value;
            so.ApplyModifiedProperties();
        }

        public static void Play(int frames = 1)
        {
            EditorApplication.isPlaying = true;
            Step(frames);
        }

        public static void Step(int frames, float secondsPerFrame = 1f / 60f)
        {
            Time.captureDeltaTime = secondsPerFrame;
            for (int i = 0; i < frames; i++) EditorApplication.Step();
        }

        public static void Stop() => EditorApplication.isPlaying = false;

        /// <summary>Straight down from above the world at (x, z): the terrain's top surface.</summary>
        public static bool Down(float x, float z, out RaycastHit hit)
            => Physics.Raycast(new Vector3(x, 100f, z), Vector3.down, out hit, 200f);
    }
}
