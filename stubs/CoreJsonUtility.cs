// Stand-in for the Unity engine API (not the engine): JsonUtility, the engine's field rules on top of System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    // What is stored, as the engine's serializer: public fields and [SerializeField] fields (base classes first),
    // not static, readonly or [NonSerialized] ones, never properties. Field types: primitives, strings, enums
    // (as numbers), the engine's structs (all their fields, e.g. {"x":..,"y":..,"z":..}), [Serializable]
    // classes and structs, and arrays / List<T> of those (not nested). References to engine objects are skipped.
    // A null string is written as "", a null list as [], a null [Serializable] class as a fresh instance.
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        private static readonly JsonSerializerOptions Compact = new JsonSerializerOptions
        {
            WriteIndented = false,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions
        {
            WriteIndented = true,
            IndentSize = 4,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private static readonly JsonDocumentOptions ParseOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        };

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (!IsComposite(t) && !IsUnityObject(t)) return "{}";
            return WriteObject(obj, t, 0).ToJsonString(prettyPrint ? Pretty : Compact);
        }

        /// <summary>
        /// Unity also has FromJsonOverwrite, which fills the fields of an existing object, engine
        /// objects included; this stub offers only FromJson, which always builds a new instance.
        /// </summary>
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return null;
            if (IsUnityObject(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = CreateInstance(type);
            ReadObject(ParseRoot(json), target, type, 0);
            return target;
        }

        private static JsonObject ParseRoot(string json)
        {
            JsonNode node;
            try { node = JsonNode.Parse(json, null, ParseOptions); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            return node as JsonObject ?? throw new ArgumentException("JSON parse error: the root is not an object.");
        }

        // ---- type rules ----

        private static bool IsEngineType(Type t) => t.Assembly == typeof(JsonUtility).Assembly;

        internal static bool IsUnityObject(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
                if (b.FullName == "UnityEngine.Object") return true;
            return false;
        }

        private static bool IsScalar(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        private static bool IsComposite(Type t)
        {
            if (IsScalar(t) || t.IsArray || t.IsInterface || t.IsAbstract || t.IsPointer || IsUnityObject(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false; // Dictionary, decimal, DateTime ...
            if (t.IsValueType && IsEngineType(t)) return true;
#pragma warning disable SYSLIB0050 // the [Serializable] / [NonSerialized] flags are what the engine reads
            return (t.Attributes & TypeAttributes.Serializable) != 0;
#pragma warning restore SYSLIB0050
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static bool IsElementOk(Type et) => et != null && ElementType(et) == null && (IsScalar(et) || IsComposite(et));

        private static FieldInfo[] SerializedFields(Type t) => FieldCache.GetOrAdd(t, type =>
        {
            var chain = new List<Type>();
            for (Type b = type; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
            {
                if (IsEngineType(b) && IsUnityObject(b)) break; // the engine's own Object/Component/... fields
                chain.Add(b);
            }
            chain.Reverse();
            var fields = new List<FieldInfo>();
            foreach (Type b in chain)
            {
                bool allFields = b.IsValueType && IsEngineType(b);
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
#pragma warning restore SYSLIB0050
                    if (allFields || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) fields.Add(f);
                }
            }
            return fields.ToArray();
        });

        private static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        private static JsonObject WriteObject(object obj, Type t, int depth)
        {
            var jo = new JsonObject();
            foreach (FieldInfo f in SerializedFields(t))
                if (TryWrite(f.GetValue(obj), f.FieldType, depth + 1, out JsonNode node)) jo[f.Name] = node;
            return jo;
        }

        private static bool TryWrite(object value, Type t, int depth, out JsonNode node)
        {
            node = null;
            if (depth > MaxDepth) return false;
            if (t == typeof(string)) { node = JsonValue.Create((string)value ?? ""); return true; }
            if (t == typeof(bool)) { node = JsonValue.Create((bool)value); return true; }
            if (t == typeof(float)) { node = WriteFloating((float)value); return true; }
            if (t == typeof(double)) { node = WriteFloating((double)value); return true; }
            if (t == typeof(ulong)) { node = JsonValue.Create((ulong)value); return true; }
            if (t == typeof(char)) { node = JsonValue.Create((int)(char)value); return true; }
            if (t.IsEnum || t.IsPrimitive)
            {
                if (t.IsEnum && Enum.GetUnderlyingType(t) == typeof(ulong)) { node = JsonValue.Create(Convert.ToUInt64(value)); return true; }
                if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
                node = JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return true;
            }
            Type et = ElementType(t);
            if (et != null)
            {
                if (!IsElementOk(et)) return false;
                var arr = new JsonArray();
                if (value is IList list)
                    foreach (object e in list)
                        arr.Add(TryWrite(e, et, depth + 1, out JsonNode en) ? en : null);
                node = arr;
                return true;
            }
            if (IsComposite(t))
            {
                value ??= CreateInstance(t);
                node = WriteObject(value, t, depth);
                return true;
            }
            // Fields that reference engine objects reach this point and are left out of the JSON;
            // Unity instead writes such a reference as an object holding its instanceID.
            return false;
        }

        private static JsonNode WriteFloating(double d)
        {
            if (double.IsNaN(d)) return JsonValue.Create("NaN");
            if (double.IsPositiveInfinity(d)) return JsonValue.Create("Infinity");
            if (double.IsNegativeInfinity(d)) return JsonValue.Create("-Infinity");
            return JsonValue.Create(d);
        }

        private static JsonNode WriteFloating(float f) =>
            float.IsNaN(f) || float.IsInfinity(f) ? WriteFloating((double)f) : JsonValue.Create(f);

        // ---- reading ----

        private static void ReadObject(JsonObject jo, object target, Type t, int depth)
        {
            foreach (FieldInfo f in SerializedFields(t))
            {
                if (!TryGetField(jo, f, out JsonNode node)) continue;
                if (TryRead(node, f.FieldType, f.GetValue(target), depth + 1, out object value)) f.SetValue(target, value);
            }
        }

        private static bool TryGetField(JsonObject jo, FieldInfo f, out JsonNode node)
            => jo.TryGetPropertyValue(f.Name, out node);

        private static bool TryRead(JsonNode node, Type t, object existing, int depth, out object value)
        {
            value = null;
            if (node == null || depth > MaxDepth) return false;
            JsonValueKind kind = node.GetValueKind();
            if (t == typeof(string))
            {
                if (kind != JsonValueKind.String) return false;
                value = node.GetValue<string>();
                return true;
            }
            if (t == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) { value = kind == JsonValueKind.True; return true; }
                if (kind == JsonValueKind.Number) { value = ParseDouble(node) != 0d; return true; }
                return false;
            }
            if (t.IsEnum || t.IsPrimitive)
            {
                double d;
                if (kind == JsonValueKind.Number) d = ParseDouble(node);
                else if (kind == JsonValueKind.String && (t == typeof(float) || t == typeof(double)) &&
                         double.TryParse(node.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                else return false;
                if (t == typeof(float)) { value = (float)d; return true; }
                if (t == typeof(double)) { value = d; return true; }
                if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
                if (t == typeof(char)) { value = (char)(long)d; return true; }
                string raw = node.ToJsonString();
                Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                object n;
                if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) n = Convert.ChangeType(l, target, CultureInfo.InvariantCulture);
                else if (ulong.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong ul)) n = Convert.ChangeType(ul, target, CultureInfo.InvariantCulture);
                else n = Convert.ChangeType(Math.Truncate(d), target, CultureInfo.InvariantCulture);
                value = t.IsEnum ? Enum.ToObject(t, n) : n;
                return true;
            }
            Type et = ElementType(t);
            if (et != null)
            {
                if (!IsElementOk(et) || node is not JsonArray arr) return false;
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JsonNode en in arr)
                    list.Add(TryRead(en, et, null, depth + 1, out object ev) ? ev : DefaultOf(et));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(et, list.Count);
                    list.CopyTo(a, 0);
                    value = a;
                }
                else value = list;
                return true;
            }
            if (IsComposite(t))
            {
                if (node is not JsonObject jo) return false;
                object target = existing ?? CreateInstance(t);
                ReadObject(jo, target, t, depth);
                value = target;
                return true;
            }
            return false;
        }

        private static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) ? "" : IsComposite(t) ? CreateInstance(t) : null;

        private static double ParseDouble(JsonNode node) =>
            double.Parse(node.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
