// Stand-in for the Unity engine API (not the engine): Shader, Material (stores what is set on it) and the blend/cull enums.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0 }
    public enum CompareFunction { Always = 8 }
}

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags { RealtimeEmissive = 1, EmissiveIsBlack = 4 }

    /// <summary>A stand-in shader: any name is found, and it declares every property.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();

        Shader(string shaderName) { name = shaderName; }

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
        Dictionary<int, Vector4[]> m_VectorArrays = new Dictionary<int, Vector4[]>();
        List<string> m_Keywords = new List<string>();
        MaterialGlobalIlluminationFlags m_GIFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        int m_RenderQueue = -1;

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }

        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : 2000; set => m_RenderQueue = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get => m_GIFlags; set => m_GIFlags = value; }

        // The main colour/texture are the shader's [MainColor]/[MainTexture]: _BaseColor/_BaseMap on URP shaders, else _Color/_MainTex.
        bool Urp => m_Shader != null && m_Shader.name.StartsWith("Universal Render Pipeline", StringComparison.Ordinal);
        public Texture mainTexture { get => GetTexture(Urp ? "_BaseMap" : "_MainTex"); set => SetTexture(Urp ? "_BaseMap" : "_MainTex", value); }

        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public bool SetPass(int pass) => true;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => m_Vectors.TryGetValue(nameID, out Vector4 v) ? new Color(v.x, v.y, v.z, v.w) : Color.white;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out float f) ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => m_Textures.TryGetValue(nameID, out Texture t) ? t : null;

        public void SetVectorArray(int nameID, Vector4[] values) => m_VectorArrays[nameID] = (Vector4[])values.Clone();
        public Vector4[] GetVectorArray(string name) => GetVectorArray(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(int nameID) => m_VectorArrays.TryGetValue(nameID, out Vector4[] v) ? (Vector4[])v.Clone() : null;

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }
}
