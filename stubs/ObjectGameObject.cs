// Stand-in for the Unity engine API (not the engine): GameObject (components, activation, tag, layer, scene) and AddComponent's rules.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_InScene;   // false for prefab assets: no life cycle, not found
        [NonSerialized] internal bool m_Dying;     // being destroyed: already inactive
        [NonSerialized] string m_Tag = "Untagged";
        [NonSerialized] int m_Layer;

        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            m_Name = name ?? "";
            m_InScene = inScene;
            var tr = new Transform { m_GameObject = this };
            m_Components.Add(tr);
            Life.Register(this);
        }

        public Transform transform => (Transform)m_Components[0];
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any tag is stored here, and null or empty becomes Untagged; Unity rejects a tag that is
        /// not defined in its tag manager with an error.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// This only compares the strings; Unity also logs an error when the tag asked for is not
        /// defined, which this stub never does.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;
        public Scene scene => m_InScene ? SceneManager.GetActiveScene() : default;

        // ---- activation
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_Dying || !m_ActiveSelf) return false;
                var p = transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        // ---- components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Honours [DisallowMultipleComponent] (logs a warning, returns null) and [RequireComponent]
        /// (adds the missing ones first). Outside Play this is the editor's "Add Component":
        /// [ExecuteAlways] scripts get Awake/OnEnable, then every script gets Reset and OnValidate.
        /// In Play: Awake, OnEnable, and Start before its first Update.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract
                || typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent: cannot add '{componentType}' to '{m_Name}'.");
                return null;
            }
            var single = componentType;
            while (single != null && !single.IsDefined(typeof(DisallowMultipleComponent), false)) single = single.BaseType;
            if (single != null && m_Components.Any(c => single.IsAssignableFrom(c.GetType())))
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {m_Name} because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);

            var comp = (Component)Activator.CreateInstance(componentType, true);
            comp.m_GameObject = this;
            m_Components.Add(comp);
            if (comp is MonoBehaviour mb)
            {
                Life.Sync(mb);
                if (!Application.IsPlayingState && !mb.m_Destroyed)
                {
                    Life.Send(mb, "Reset");
                    if (!mb.m_Destroyed) Life.Send(mb, "OnValidate");
                }
            }
            return comp;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.m_Components.OfType<T>());
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }
    }
}
