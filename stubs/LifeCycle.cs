// Stand-in for the Unity engine API (not the engine): the life cycle (messages by reflection, Play mode, frames, destruction).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's scene and player loop. Scripts get their messages (Awake, OnEnable, Start,
    /// Update, ...) by reflection, any visibility, as the engine does; exceptions they throw
    /// propagate to the host. Driven by UnityEditor.EditorApplication.
    /// </summary>
    internal static class Life
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();          // live scene objects and prefab assets
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, bool> s_RunsInEditMode = new Dictionary<Type, bool>();

        internal static void Register(GameObject go) => s_Objects.Add(go);
        /// <summary>Snapshot of the GameObjects in the scene (not prefab assets, not destroyed), oldest first.</summary>
        internal static GameObject[] SceneObjects() => s_Objects.Where(g => g.m_InScene && !g.m_Destroyed).ToArray();

        // ---- messages
        internal static object Send(Object target, string message)
        {
            var m = Method(target.GetType(), message);
            return m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
        static MethodInfo Method(Type type, string message)
        {
            if (s_Methods.TryGetValue((type, message), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return s_Methods[(type, message)] = found;
        }
        /// <summary>[ExecuteAlways] / [ExecuteInEditMode] on the class itself (not inherited, as in the engine).</summary>
        static bool RunsInEditMode(Type type)
        {
            if (!s_RunsInEditMode.TryGetValue(type, out var runs))
                s_RunsInEditMode[type] = runs = type.IsDefined(typeof(ExecuteAlways), false) || type.IsDefined(typeof(ExecuteInEditMode), false);
            return runs;
        }

        /// <summary>
        /// Brings a script in line with its state: Awake once its object is active in the scene
        /// (and scripts run: Play, or [ExecuteAlways]), OnEnable / OnDisable as it becomes
        /// enabled-and-active or stops being so. Coroutines stop when its object goes inactive.
        /// </summary>
        internal static void Sync(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null) return;
            var go = b.m_GameObject;
            bool runs = go.m_InScene && (Application.IsPlayingState || RunsInEditMode(b.GetType()));
            if (runs && !b.m_Awoken && go.activeInHierarchy)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
                if (b.m_Destroyed) return;
            }
            bool enable = runs && b.m_Awoken && b.m_Enabled && go.activeInHierarchy;
            if (enable && !b.m_EnableCalled)
            {
                b.m_EnableCalled = true;
                Send(b, "OnEnable");
            }
            else if (!enable && b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                Send(b, "OnDisable");
            }
            if (!go.activeInHierarchy && b.m_Coroutines.Count > 0) b.StopAllCoroutines();
        }
        internal static void SyncHierarchy(GameObject root)
        {
            foreach (var go in Tree(root))
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
        }
        internal static void Awaken(ScriptableObject so)
        {
            Send(so, "Awake");
            if (so.m_Destroyed) return;
            so.m_EnableCalled = true;
            Send(so, "OnEnable");
        }
        /// <summary>The object and all its descendants, parents first.</summary>
        internal static List<GameObject> Tree(GameObject root)
        {
            var all = new List<GameObject> { root };
            for (int i = 0; i < all.Count; i++)
                foreach (var child in all[i].transform.m_Children) all.Add(child.gameObject);
            return all;
        }
        static IEnumerable<MonoBehaviour> Scripts(GameObject[] objects)
            => objects.SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToArray());

        // ---- destruction
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!s_PendingDestroy.Any(p => ReferenceEquals(p.obj, obj))) s_PendingDestroy.Add((obj, Time.time + Mathf.Max(0f, delay)));
        }
        static void FlushDestroys(bool all)
        {
            while (true)
            {
                int i = s_PendingDestroy.FindIndex(p => all || p.time <= Time.time);
                if (i < 0) return;
                var obj = s_PendingDestroy[i].obj;
                s_PendingDestroy.RemoveAt(i);
                DestroyNow(obj);
            }
        }
        /// <summary>OnDisable, then OnDestroy (scripts that woke), then the object and its children are gone.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.m_Dying) break;
                    var tree = Tree(go);
                    foreach (var g in tree) g.m_Dying = true;
                    foreach (var mb in Scripts(tree.ToArray()))
                        if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
                    foreach (var mb in Scripts(tree.ToArray()))
                        if (mb.m_Awoken && !mb.m_Destroyed) { mb.StopAllCoroutines(); Send(mb, "OnDestroy"); }
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    foreach (var g in tree)
                    {
                        foreach (var c in g.m_Components) c.m_Destroyed = true;
                        g.m_Destroyed = true;
                        s_Objects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError($"Can't destroy Transform component of '{t.name}'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        if (b.m_EnableCalled) { b.m_EnableCalled = false; Send(b, "OnDisable"); }
                        b.StopAllCoroutines();
                        if (b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
                    }
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    if (so.m_EnableCalled) { so.m_EnableCalled = false; Send(so, "OnDisable"); }
                    Send(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // ---- Play mode
        /// <summary>As loading the scene: every active script gets Awake then OnEnable, Start comes before its first Update.</summary>
        internal static void EnterPlay()
        {
            if (Application.IsPlayingState) return;
            var objects = SceneObjects();
            foreach (var mb in Scripts(objects))
                if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }   // the edit-mode run of [ExecuteAlways] scripts ends
            foreach (var mb in Scripts(objects)) { mb.m_Awoken = mb.m_Started = false; mb.StopAllCoroutines(); }
            Application.IsPlayingState = true;
            foreach (var go in objects)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
        }
        /// <summary>OnApplicationQuit to every script that woke, then OnDisable, then Play ends.</summary>
        internal static void LeavePlay()
        {
            if (!Application.IsPlayingState) return;
            FlushDestroys(true);
            var objects = SceneObjects();
            foreach (var mb in Scripts(objects))
                if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnApplicationQuit");
            foreach (var mb in Scripts(objects))
            {
                if (mb.m_EnableCalled && !mb.m_Destroyed) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
                mb.StopAllCoroutines();
            }
            Application.IsPlayingState = false;
        }

        /// <summary>One frame: time, input, Start, Update, coroutines, LateUpdate, OnRenderObject, OnGUI, destroys.</summary>
        internal static void Step()
        {
            if (!Application.IsPlayingState)
                throw new InvalidOperationException("EditorApplication.Step() runs a Play frame: set EditorApplication.isPlaying = true first.");
            Time.Advance();
            InputSystem.InputFrame.Update();

            foreach (var mb in Scripts(SceneObjects()))
                if (mb.m_EnableCalled && !mb.m_Started && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    if (Send(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            Broadcast("Update");
            foreach (var mb in Scripts(SceneObjects()))
                foreach (var co in mb.m_Coroutines.ToArray())
                    if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) co.Tick();
            Broadcast("LateUpdate");
            Broadcast("OnRenderObject");
            GUI.BeginFrame();
            Broadcast("OnGUI");
            FlushDestroys(false);
        }
        static void Broadcast(string message)
        {
            foreach (var mb in Scripts(SceneObjects()))
                if (mb.m_EnableCalled && mb.m_Started && !mb.m_Destroyed) Send(mb, message);
        }

        /// <summary>Leaves Play, destroys every GameObject (scene and prefab assets), resets time, input and cursor.</summary>
        internal static void NewScene()
        {
            ExceptionDispatchInfo first = null;
            void Try(Action a) { try { a(); } catch (Exception e) { first ??= ExceptionDispatchInfo.Capture(e); } }
            Try(LeavePlay);
            Application.IsPlayingState = false;
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) Try(() => DestroyNow(go));
            foreach (var go in s_Objects) go.m_Destroyed = true;
            s_Objects.Clear();
            s_PendingDestroy.Clear();
            Time.Reset();
            InputSystem.InputFrame.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            first?.Throw();
        }
    }
}
