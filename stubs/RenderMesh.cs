// Stand-in for the Unity engine API (not the engine): Mesh, MeshFilter, Renderer, MeshRenderer and their enums.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>Holds its data; getters return copies, as the engine's do.</summary>
    public sealed class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;
        IndexFormat m_IndexFormat = IndexFormat.UInt16;
        /// <summary>Bumped on every data change (mesh colliders rebuild their cache from it).</summary>
        [NonSerialized] internal int m_Version;

        public Mesh() { }

        public IndexFormat indexFormat { get => m_IndexFormat; set => m_IndexFormat = value; }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public bool isReadable => true;

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                int n = Math.Max(0, value);
                while (m_SubMeshes.Count > n) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < n) m_SubMeshes.Add(new int[0]);
                Changed();
            }
        }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => SetVertices(value); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set { m_Normals = Copy(value); Changed(); } }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set { m_Tangents = Copy(value); Changed(); } }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set { m_Colors = Copy(value); Changed(); } }
        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set { m_Colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); Changed(); }
        }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set { m_UV = Copy(value); Changed(); } }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set { m_UV2 = Copy(value); Changed(); } }
        /// <summary>All submeshes' triangles; setting makes it one submesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get => AllIndices();
            set { m_SubMeshes = new List<int[]> { CheckIndices(Copy(value)) }; RecalculateBounds(); Changed(); }
        }

        // ---- Set*/Get*
        public void SetVertices(List<Vector3> inVertices) => SetVertices(ToArray(inVertices));
        public void SetVertices(Vector3[] inVertices)
        {
            inVertices = inVertices ?? new Vector3[0];
            // A 16-bit index buffer cannot address more vertices; the engine refuses them.
            if (m_IndexFormat == IndexFormat.UInt16 && inVertices.Length > 65535)
            {
                Debug.LogError($"Mesh.vertices is too large. A mesh may not have more than 65535 vertices with IndexFormat.UInt16 ({inVertices.Length} given).");
                return;
            }
            m_Vertices = (Vector3[])inVertices.Clone();
            Changed();
        }
        public void SetNormals(List<Vector3> inNormals) { m_Normals = ToArray(inNormals); Changed(); }
        public void SetNormals(Vector3[] inNormals) { m_Normals = Copy(inNormals); Changed(); }
        public void SetTangents(List<Vector4> inTangents) { m_Tangents = ToArray(inTangents); Changed(); }
        public void SetTangents(Vector4[] inTangents) { m_Tangents = Copy(inTangents); Changed(); }
        public void SetColors(List<Color> inColors) { m_Colors = ToArray(inColors); Changed(); }
        public void SetColors(Color[] inColors) { m_Colors = Copy(inColors); Changed(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors?.ToArray(); }
        public void SetColors(Color32[] inColors) { colors32 = inColors; }
        public void SetUVs(int channel, List<Vector2> uvs) { SetUV(channel, ToArray(uvs)); }
        public void SetUVs(int channel, Vector2[] uvs) { SetUV(channel, Copy(uvs)); }
        public void SetUVs(int channel, List<Vector3> uvs) { SetUV(channel, uvs?.Select(v => new Vector2(v.x, v.y)).ToArray()); }
        public void SetUVs(int channel, List<Vector4> uvs) { SetUV(channel, uvs?.Select(v => new Vector2(v.x, v.y)).ToArray()); }
        void SetUV(int channel, Vector2[] uvs)
        {
            uvs = uvs ?? new Vector2[0];
            if (channel == 0) m_UV = uvs; else if (channel == 1) m_UV2 = uvs;
            Changed();
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(triangles?.ToArray(), submesh, calculateBounds, baseVertex);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new ArgumentException($"Mesh.SetTriangles: submesh index {submesh} is out of bounds (subMeshCount {m_SubMeshes.Count}).");
            int[] idx = Copy(triangles);
            if (baseVertex != 0) for (int i = 0; i < idx.Length; i++) idx[i] += baseVertex;
            m_SubMeshes[submesh] = CheckIndices(idx);
            if (calculateBounds) RecalculateBounds();
            Changed();
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(indices, submesh, calculateBounds, baseVertex);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(indices, submesh, calculateBounds, baseVertex);

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(m_SubMeshes[submesh]); }
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(channel == 0 ? m_UV : channel == 1 ? m_UV2 : new Vector2[0]); }

        // ---- whole-mesh operations
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_Colors = new Color[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default;
            Changed();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 lo = m_Vertices[0], hi = lo;
            foreach (Vector3 v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            var b = new Bounds();
            b.SetMinMax(lo, hi);
            m_Bounds = b;
        }

        /// <summary>Area-weighted face normals summed per vertex (vertices are not welded, as in the engine).</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
            Changed();
        }

        public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; Changed(); }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        // ---- internals
        internal int[] AllIndices()
        {
            if (m_SubMeshes.Count == 1) return (int[])m_SubMeshes[0].Clone();
            return m_SubMeshes.SelectMany(s => s).ToArray();
        }

        internal Mesh Clone()
        {
            var m = (Mesh)MemberwiseClone();
            m.AssignId();
            m.m_SubMeshes = m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
            return m;
        }

        int[] CheckIndices(int[] idx)
        {
            foreach (int i in idx)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException($"Mesh: triangle index {i} is out of bounds (vertexCount {m_Vertices.Length}).");
            return idx;
        }

        void Changed() => m_Version++;
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        static T[] ToArray<T>(List<T> l) => l == null ? new T[0] : l.ToArray();
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] Mesh m_OwnInstance;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>This filter's own mesh: a shared mesh is copied on first access, as in the engine.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = m_OwnInstance = new Mesh(); return m_Mesh; }
                if (!ReferenceEquals(m_Mesh, m_OwnInstance))
                {
                    Mesh copy = m_Mesh.Clone();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = m_OwnInstance = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = m_OwnInstance = value; }
        }
    }

    /// <summary>Draws nothing; keeps its settings and its world bounds.</summary>
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        bool m_ReceiveShadows = true;
        bool m_ForceRenderingOff;
        [NonSerialized] List<Material> m_Owned;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get => m_ForceRenderingOff; set => m_ForceRenderingOff = value; }
        public ShadowCastingMode shadowCastingMode { get => m_ShadowCastingMode; set => m_ShadowCastingMode = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
        public bool isVisible => m_Enabled && !m_ForceRenderingOff && m_GameObject != null && m_GameObject.activeInHierarchy;

        /// <summary>The mesh's bounds in the object's own space.</summary>
        public Bounds localBounds => LocalBounds();
        internal virtual Bounds LocalBounds() => default;

        /// <summary>World-space box around the local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds();
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = lb.extents;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(lb.center), ext * 2f);
            }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; else m_Materials = (Material[])m_Materials.Clone(); m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }

        /// <summary>This renderer's own copy of the shared material, made on first access (as in the engine).</summary>
        public Material material
        {
            get { InstantiateMaterials(true); return sharedMaterial; }
            set { sharedMaterial = value; Owned.Add(value); }
        }
        public Material[] materials
        {
            get { InstantiateMaterials(false); return sharedMaterials; }
            set { sharedMaterials = value; if (value != null) Owned.AddRange(value); }
        }

        List<Material> Owned => m_Owned ??= new List<Material>();
        void InstantiateMaterials(bool firstOnly)
        {
            for (int i = 0; i < (firstOnly ? Math.Min(1, m_Materials.Length) : m_Materials.Length); i++)
            {
                Material m = m_Materials[i];
                if (m == null || Owned.Any(o => ReferenceEquals(o, m))) continue;
                var copy = new Material(m) { name = m.name + " (Instance)" };
                Owned.Add(copy);
                m_Materials = (Material[])m_Materials.Clone();
                m_Materials[i] = copy;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
        }
    }
}
