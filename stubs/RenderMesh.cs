// Stand-in for the Unity engine API (not the engine): Mesh, MeshFilter, Renderer, MeshRenderer and their enums.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    /// <summary>Holds its data; getters return copies, as the engine's do.</summary>
    public sealed class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;
        IndexFormat m_IndexFormat = IndexFormat.UInt16;
        /// <summary>Bumped on every data change (mesh colliders rebuild their cache from it).</summary>
        [NonSerialized] internal int m_Version;

        public Mesh() { }

        public IndexFormat indexFormat { get => m_IndexFormat; set => m_IndexFormat = value; }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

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
            // Unity logs an error and refuses a vertex array shorter than the triangles' indices
            // need, but this stub accepts it, so existing indices can then point past the end and
            // RecalculateNormals would throw.
            m_Vertices = (Vector3[])inVertices.Clone();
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

        // ---- whole-mesh operations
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

        // ---- internals
        internal int[] AllIndices()
        {
            if (m_SubMeshes.Count == 1) return (int[])m_SubMeshes[0].Clone();
            return m_SubMeshes.SelectMany(s => s).ToArray();
        }

        int[] CheckIndices(int[] idx)
        {
            // An index outside the vertex range throws ArgumentException here, whereas Unity
            // reports it as a logged error rather than throwing.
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

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    /// <summary>Draws nothing; keeps its settings and its world bounds.</summary>
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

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
