// Stand-in for the Unity engine API (not the engine): Instantiate's deep copy and the serialized-field rules it shares with SerializedObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies objects as the engine's serializer does. Project classes: their serialized fields
    /// (public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type);
    /// other fields keep what the constructor gives them. The stand-in's own engine classes: all
    /// their fields. References to objects inside the copied hierarchy point to the copies;
    /// references to anything else (assets, other scene objects) are shared.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                var source = original as GameObject ?? ((Component)original).gameObject;
                var clone = CloneHierarchy(source, parent == null || parent.gameObject.m_InScene, map);
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform, s = source.transform;
                if (parent != null)
                {
                    t.m_Parent = parent;
                    parent.m_Children.Add(t);
                }
                if (position.HasValue) t.SetPositionAndRotation(position.Value, rotation.Value);
                else if (parent == null || worldSpace) t.SetPositionAndRotation(s.position, s.rotation);
                Life.SyncHierarchy(clone);   // Awake/OnEnable now (Play, or [ExecuteAlways]); Start before the next Update
                return map[original];
            }
            var copy = NewObject(original.GetType());
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            if (copy is ScriptableObject so) Life.Awaken(so);
            return copy;
        }

        /// <summary>A copy of the hierarchy, kept out of the scene when <paramref name="inScene"/> is false (a prefab asset). No messages are sent.</summary>
        internal static GameObject CloneHierarchy(GameObject source, bool inScene, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(source, inScene, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return root;
        }

        static GameObject CloneTree(GameObject src, bool inScene, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, inScene)
            {
                m_ActiveSelf = src.m_ActiveSelf, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags
            };
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            dst.transform.hideFlags = src.transform.hideFlags;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = dst;
                copy.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                dst.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.m_Children)
            {
                var ct = CloneTree(child.gameObject, inScene, map, pairs).transform;
                ct.m_Parent = dst.transform;
                dst.transform.m_Children.Add(ct);
            }
            return dst;
        }

        static Object NewObject(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return (Object)ctor.Invoke(null);
            var obj = (Object)RuntimeHelpers.GetUninitializedObject(type);
            obj.AssignId();
            return obj;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy. Unity's serializer keeps no null string,
                // array, list or serializable-class field, so a Unity clone gets an empty or new
                // value there instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return null;
            }
            var type = value.GetType();
            if (IsPlain(type)) return value;
            if (value is Array array)
            {
                var elem = type.GetElementType();
                if (IsPlain(elem)) return array.Clone();
                var a = Array.CreateInstance(elem, array.Length);
                for (int i = 0; i < a.Length; i++) a.SetValue(Copy(array.GetValue(i), map), i);
                return a;
            }
            if (type.IsGenericType && value is IList list)
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in list) l.Add(Copy(item, map));
                return l;
            }
            if (type.IsGenericType && value is IDictionary dict)
            {
                var d = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) d[Copy(e.Key, map)] = Copy(e.Value, map);
                return d;
            }
            if (!type.IsValueType && type.Assembly != s_Engine && !IsUserSerializable(type)) return value;   // not serialized: shared
            // The copy takes the value's runtime type, so a subclass stays a subclass. Without
            // [SerializeReference], Unity's serializer copies a plain serializable class as the
            // field's declared type.
            object copy = !type.IsValueType && type.Assembly != s_Engine && type.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(type)
                : s_MemberwiseClone.Invoke(value, null);
            CopyFields(value, copy, map);
            return copy;
        }

        /// <summary>Value types without references (Vector3, Color, int...): copying the value is a deep copy.</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            if (s_Plain.TryGetValue(t, out var plain)) return plain;
            s_Plain[t] = true;   // guards recursion
            plain = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!IsPlain(f.FieldType)) { plain = false; break; }
            return s_Plain[t] = plain;
        }

        /// <summary>
        /// Generic classes are never serializable here. Current Unity does serialize fields whose
        /// type is a closed generic [Serializable] class.
        /// </summary>
        static bool IsUserSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
                                                 && t.Namespace?.StartsWith("System") != true;

        /// <summary>Can the engine serialize a field of this type?</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            // Nested containers such as int[][] or List<int[]> pass these recursive checks. Unity
            // does not serialize a container of containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            return t.Assembly == s_Engine || IsUserSerializable(t);
        }

        /// <summary>Is this field serialized: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type?</summary>
        internal static bool IsSerializedField(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);

        /// <summary>
        /// The fields a copy carries, base class first: the serialized ones of project classes, all
        /// of the stand-in's engine classes (except [NonSerialized] bookkeeping and events).
        /// </summary>
        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object)
                 && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engine = t.Assembly == s_Engine;
                    if (engine ? !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerializedField(f))
                        fields.Add(f);
                }
            return s_Fields[type] = fields.ToArray();
        }
    }
}
