/*
 * Saves and loads the digging done to a landscape as one JSON file per id under
 * Application.persistentDataPath, and defines a project asset that holds the same kind of
 * operation list. Save wraps the operations in LandscapeDestructionData and writes it with
 * JsonUtility, TryLoad reads that file back, and Delete removes it. All three find the file
 * through GetSavePath, which runs the id through Sanitize. Exceptions raised inside their try
 * blocks are logged with Debug.LogError rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// This is the object written to disk, because JsonUtility needs an object at the root rather
    /// than a bare list.
    /// </summary>
    [Serializable]
    public sealed class LandscapeDestructionData
    {
        public string landscapeId;
        public int    version = 1;
        public List<LandscapeDeformOperation> operations = new List<LandscapeDeformOperation>();
    }

    public static class LandscapeDestructionStore
    {
        const string FolderName = "UltimateProceduralCaves";

        public static string GetSavePath(string landscapeId)
        {
            // Example: id "Mine/A" becomes persistentDataPath/UltimateProceduralCaves/Mine_A.json,
            // and ids that sanitize to the same text, such as "Mine/A" and "Mine_A", share one
            // file.
            return System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, FolderName),
                                          Sanitize(landscapeId) + ".json");
        }

        public static bool Exists(string landscapeId) => System.IO.File.Exists(GetSavePath(landscapeId));

        public static void Save(string landscapeId, IReadOnlyList<LandscapeDeformOperation> operations)
        {
            try
            {
                var data = new LandscapeDestructionData { landscapeId = landscapeId };
                // A null list still writes a file with an empty operations list, which TryLoad
                // later reports as a successful load with nothing in it.
                if (operations != null) data.operations.AddRange(operations);

                string path = GetSavePath(landscapeId);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path) ?? string.Empty);
                System.IO.File.WriteAllText(path, JsonUtility.ToJson(data));
            }
            catch (Exception ex)
            {
                Debug.LogError($"{nameof(LandscapeDestructionStore)}: failed to save '{landscapeId}': {ex.Message}");
            }
        }

        public static bool TryLoad(string landscapeId, out List<LandscapeDeformOperation> operations)
        {
            // Assigned before any return, so callers get an empty list rather than null even when
            // the result is false.
            operations = new List<LandscapeDeformOperation>();
            string path = GetSavePath(landscapeId);
            // A missing file is the ordinary no-save case, so it returns false without logging.
            if (!System.IO.File.Exists(path)) return false;

            try
            {
                var data = JsonUtility.FromJson<LandscapeDestructionData>(System.IO.File.ReadAllText(path));
                // A file that parses but carries no list still counts as loaded and yields the
                // empty list.
                if (data?.operations != null) operations = data.operations;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"{nameof(LandscapeDestructionStore)}: failed to load '{landscapeId}': {ex.Message}");
                return false;
            }
        }

        public static void Delete(string landscapeId)
        {
            try
            {
                string path = GetSavePath(landscapeId);
                if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            }
            catch (Exception ex)
            {
                Debug.LogError($"{nameof(LandscapeDestructionStore)}: failed to delete '{landscapeId}': {ex.Message}");
            }
        }

        static string Sanitize(string id)
        {
            // Null or empty ids all map to landscape.json, so they share one save.
            if (string.IsNullOrEmpty(id)) return "landscape";
            var sb = new System.Text.StringBuilder(id.Length);
            foreach (char c in id)
            {
                bool invalid = Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), c) >= 0;
                // Each invalid character becomes one underscore, so the result keeps the id's
                // length.
                sb.Append(invalid ? '_' : c);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Project asset that holds the digging operations of a landscape.
    /// Create one via Assets ▸ Create ▸ BelnoDor ▸ Ultimate Procedural Caves ▸ Landscape Dig Info.
    /// </summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Caves/Landscape Dig Info",
                     fileName = "LandscapeDigInfo")]
    public sealed class LandscapeDigInfo : ScriptableObject
    {
        [Tooltip("Every digging operation, in the order it was applied. Replayed onto the terrain on load.")]
        public List<LandscapeDeformOperation> operations = new List<LandscapeDeformOperation>();

        public int Count => operations == null ? 0 : operations.Count;

        /// <summary>Replace the saved operations with the given ones.</summary>
        public void SetOperations(IReadOnlyList<LandscapeDeformOperation> ops)
        {
            // The list is recreated if serialization left it null and then cleared, so afterwards
            // it holds exactly the entries of ops, or none when ops is null.
            if (operations == null) operations = new List<LandscapeDeformOperation>();
            operations.Clear();
            if (ops == null) return;
            for (int i = 0; i < ops.Count; i++) operations.Add(ops[i]);
        }

        public void Clear() => operations?.Clear();
    }
}
