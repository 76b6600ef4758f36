// Stand-in for the Unity engine API (not the engine): Shader, Material (stores what is set on it) and the blend/cull enums.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }

    /// <summary>A stand-in shader: any name is found, and it declares every property.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();

        Shader(string shaderName) { name = shaderName; }

        public bool isSupported => true;

        /// <summary>The same Shader for the same name; null only for a null or empty name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Shaders.TryGetValue(name, out Shader s) || s == null) s_Shaders[name] = s = new Shader(name);
            return s;
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? "";
            if (!s_Ids.TryGetValue(name, out int id)) { id = s_Names.Count + 1; s_Ids[name] = id; s_Names.Add(name); }
            return id;
        }
    }

    /// <summary>Stores what is set on it, by property id. Unset reads: colour white, float/int 0, vector zero, texture null.</summary>
    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();   // colours and vectors share storage
        Dictionary<int, float> m_Floats = new Dictionary<int, float>();        // floats and ints share storage
        Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        Dictionary<int, Vector2> m_TexScale = new Dictionary<int, Vector2>(), m_TexOffset = new Dictionary<int, Vector2>();
        Dictionary<int, Vector4[]> m_VectorArrays = new Dictionary<int, Vector4[]>();
        Dictionary<int, float[]> m_FloatArrays = new Dictionary<int, float[]>();
        List<string> m_Keywords = new List<string>();
        MaterialGlobalIlluminationFlags m_GIFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        int m_RenderQueue = -1;
        bool m_EnableInstancing;

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); m_Shader = source.m_Shader; name = source.name; }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : 2000; set => m_RenderQueue = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get => m_GIFlags; set => m_GIFlags = value; }
        public bool enableInstancing { get => m_EnableInstancing; set => m_EnableInstancing = value; }
        public int passCount => 1;

        // The main colour/texture are the shader's [MainColor]/[MainTexture]: _BaseColor/_BaseMap on URP shaders, else _Color/_MainTex.
        bool Urp => m_Shader != null && m_Shader.name.StartsWith("Universal Render Pipeline", StringComparison.Ordinal);
        public Color color { get => GetColor(Urp ? "_BaseColor" : "_Color"); set => SetColor(Urp ? "_BaseColor" : "_Color", value); }
        public Texture mainTexture { get => GetTexture(Urp ? "_BaseMap" : "_MainTex"); set => SetTexture(Urp ? "_BaseMap" : "_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale(Urp ? "_BaseMap" : "_MainTex"); set => SetTextureScale(Urp ? "_BaseMap" : "_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(Urp ? "_BaseMap" : "_MainTex"); set => SetTextureOffset(Urp ? "_BaseMap" : "_MainTex", value); }

        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public bool SetPass(int pass) => true;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Vectors.TryGetValue(nameID, out Vector4 v) ? new Color(v.x, v.y, v.z, v.w) : Color.white;

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_Vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out float f) ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public void SetInteger(int nameID, int value) => SetFloat(nameID, value);
        public int GetInteger(string name) => (int)GetFloat(name);
        public int GetInteger(int nameID) => (int)GetFloat(nameID);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Textures.TryGetValue(nameID, out Texture t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => m_TexScale[Shader.PropertyToID(name)] = value;
        public Vector2 GetTextureScale(string name) => m_TexScale.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.one;
        public void SetTextureOffset(string name, Vector2 value) => m_TexOffset[Shader.PropertyToID(name)] = value;
        public Vector2 GetTextureOffset(string name) => m_TexOffset.TryGetValue(Shader.PropertyToID(name), out Vector2 v) ? v : Vector2.zero;

        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, Vector4[] values) => m_VectorArrays[nameID] = (Vector4[])values.Clone();
        public void SetVectorArray(string name, List<Vector4> values) => SetVectorArray(Shader.PropertyToID(name), values.ToArray());
        public void SetVectorArray(int nameID, List<Vector4> values) => SetVectorArray(nameID, values.ToArray());
        public Vector4[] GetVectorArray(string name) => GetVectorArray(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(int nameID) => m_VectorArrays.TryGetValue(nameID, out Vector4[] v) ? (Vector4[])v.Clone() : null;

        public void SetColorArray(string name, Color[] values) => SetColorArray(Shader.PropertyToID(name), values);
        public void SetColorArray(int nameID, Color[] values) => m_VectorArrays[nameID] = values.Select(c => new Vector4(c.r, c.g, c.b, c.a)).ToArray();
        public void SetColorArray(string name, List<Color> values) => SetColorArray(Shader.PropertyToID(name), values.ToArray());
        public void SetColorArray(int nameID, List<Color> values) => SetColorArray(nameID, values.ToArray());
        public Color[] GetColorArray(string name) => GetColorArray(Shader.PropertyToID(name));
        public Color[] GetColorArray(int nameID) => GetVectorArray(nameID)?.Select(v => new Color(v.x, v.y, v.z, v.w)).ToArray();

        public void SetFloatArray(string name, float[] values) => SetFloatArray(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, float[] values) => m_FloatArrays[nameID] = (float[])values.Clone();
        public void SetFloatArray(string name, List<float> values) => SetFloatArray(Shader.PropertyToID(name), values.ToArray());
        public void SetFloatArray(int nameID, List<float> values) => SetFloatArray(nameID, values.ToArray());
        public float[] GetFloatArray(string name) => GetFloatArray(Shader.PropertyToID(name));
        public float[] GetFloatArray(int nameID) => m_FloatArrays.TryGetValue(nameID, out float[] v) ? (float[])v.Clone() : null;

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new List<string>(value ?? new string[0]); }

        /// <summary>Copies every stored property and keyword (not the shader or name).</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Vectors = new Dictionary<int, Vector4>(mat.m_Vectors);
            m_Floats = new Dictionary<int, float>(mat.m_Floats);
            m_Textures = new Dictionary<int, Texture>(mat.m_Textures);
            m_TexScale = new Dictionary<int, Vector2>(mat.m_TexScale);
            m_TexOffset = new Dictionary<int, Vector2>(mat.m_TexOffset);
            m_VectorArrays = mat.m_VectorArrays.ToDictionary(kv => kv.Key, kv => (Vector4[])kv.Value.Clone());
            m_FloatArrays = mat.m_FloatArrays.ToDictionary(kv => kv.Key, kv => (float[])kv.Value.Clone());
            m_Keywords = new List<string>(mat.m_Keywords);
            m_GIFlags = mat.m_GIFlags;
            m_RenderQueue = mat.m_RenderQueue;
            m_EnableInstancing = mat.m_EnableInstancing;
        }
    }
}
