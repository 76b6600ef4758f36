// Stand-in for the Unity engine API (not the engine): Object (identity, engine null, Destroy, Instantiate, Find*), HideFlags, EntityId.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Unity also names HideInHierarchy (1) and DontUnloadUnusedAsset (32). Here those bits
        /// appear only inside DontSave (52) and HideAndDontSave (61).
        /// </summary>
        None = 0, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontSave = 52, HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    /// <summary>Identifier of an Object (what GetEntityId returns).</summary>
    public readonly struct EntityId : IEquatable<EntityId>
    {
        readonly int m_Id;
        internal EntityId(int id) { m_Id = id; }
        public bool Equals(EntityId other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is EntityId e && Equals(e);
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Id.ToString();
    }

    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";
        [NonSerialized] HideFlags m_HideFlags;

        public Object() { AssignId(); }
        /// <summary>
        /// Instance IDs count up from 1 in creation order, which Unity does not promise for its own
        /// instance IDs.
        /// </summary>
        internal void AssignId() { m_InstanceID = ++s_NextId; m_Destroyed = false; }

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
        }
        public HideFlags hideFlags { get => m_HideFlags; set => m_HideFlags = value; }
        public int GetInstanceID() => m_InstanceID;
        public EntityId GetEntityId() => new EntityId(m_InstanceID);
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        // ---- engine null: a destroyed object equals null
        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceID;

        // ---- destruction
        /// <summary>While playing: at the end of the frame (or <paramref name="t"/> seconds later). Outside Play: at once.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (Application.IsPlayingState) Life.ScheduleDestroy(obj, t);
            else Life.DestroyNow(obj);
        }
        /// <summary>
        /// allowDestroyingAssets is ignored. Unity refuses to destroy an asset unless it is true,
        /// while this stub destroys any object not already destroyed.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!IsNull(obj)) Life.DestroyNow(obj);
        }

        // ---- instantiation (deep copy, see ObjectClone.cs)
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        // ---- finding: GameObjects and components of the scene only (never prefab assets or destroyed objects)
        public static T[] FindObjectsByType<T>() where T : Object => Find<T>(false, FindObjectsSortMode.None).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Find<T>(false, sortMode).ToArray();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object
            => Find<T>(findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault();

        static List<T> Find<T>(bool includeInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in Life.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.m_Components) if (c is T t) found.Add(t);
            }
            if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            return found;
        }
    }
}
