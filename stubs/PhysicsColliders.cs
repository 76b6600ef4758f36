// Stand-in for the Unity engine API (not the engine): Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A contact of a capsule with a collider: push the capsule along normal by depth to separate them.</summary>
    internal struct CapsuleContact
    {
        public Vector3 point, normal;
        public float depth;
    }

    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>World-space bounding box.</summary>
        public abstract Bounds bounds { get; }

        // ---- what each shape provides to Physics
        /// <summary>Ray with unit direction; fills point, normal, distance (and triangle data). Convex shapes miss from inside.</summary>
        internal abstract bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit);
        internal virtual Vector3 ClosestPointConvex(Vector3 p) => bounds.ClosestPoint(p);

        /// <summary>Distance between the segment a-b and this collider is at most radius.</summary>
        internal virtual bool OverlapsCapsule(Vector3 a, Vector3 b, float radius)
        {
            SegmentClosest(a, b, out Vector3 s, out Vector3 q);
            return (s - q).sqrMagnitude <= radius * radius;
        }

        /// <summary>Contacts of a capsule (segment a-b, radius) penetrating this collider.</summary>
        internal virtual void CapsuleContacts(Vector3 a, Vector3 b, float radius, List<CapsuleContact> contacts)
        {
            SegmentClosest(a, b, out Vector3 s, out Vector3 q);
            float dist = (s - q).magnitude;
            if (dist >= radius) return;
            if (dist > 1e-5f) { contacts.Add(new CapsuleContact { point = q, normal = (s - q) / dist, depth = radius - dist }); return; }
            // The axis is inside the shape: push out the way of the nearest side of the bounding box.
            Bounds bb = bounds;
            Vector3 n = s - bb.center;
            n = n.sqrMagnitude > 1e-10f ? n.normalized : Vector3.up;
            Vector3 e = bb.extents;
            float exit = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z - Vector3.Dot(s - bb.center, n);
            contacts.Add(new CapsuleContact { point = s, normal = n, depth = radius + Math.Max(0f, exit) });
        }

        /// <summary>Closest points between a segment and a convex shape, by alternating projections.</summary>
        internal void SegmentClosest(Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
        {
            onSegment = PhysicsGeometry.ClosestPointOnSegment(bounds.center, a, b);
            onShape = ClosestPointConvex(onSegment);
            for (int i = 0; i < 24; i++)
            {
                Vector3 s = PhysicsGeometry.ClosestPointOnSegment(onShape, a, b);
                Vector3 q = ClosestPointConvex(s);
                bool settled = (s - onSegment).sqrMagnitude < 1e-12f;
                onSegment = s; onShape = q;
                if (settled) break;
            }
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
        internal static float MaxAbs(float a, float b, float c) => Math.Max(Math.Abs(a), Math.Max(Math.Abs(b), Math.Abs(c)));
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        /// <summary>
        /// This box is computed whether or not the collider is enabled or its object is active;
        /// Unity gives an empty box for a disabled collider or an inactive object. The other
        /// shapes' bounds here do the same.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(m_Center), e = m_Size * 0.5f;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(c, ext * 2f);
            }
        }

        internal override Vector3 ClosestPointConvex(Vector3 p)
        {
            // Clamping in the box's own space is exact for rotated, axis-scaled boxes.
            Vector3 l = transform.worldToLocalMatrix.MultiplyPoint3x4(p);
            Vector3 lo = m_Center - m_Size * 0.5f, hi = m_Center + m_Size * 0.5f;
            var c = new Vector3(Mathf.Clamp(l.x, lo.x, hi.x), Mathf.Clamp(l.y, lo.y, hi.y), Mathf.Clamp(l.z, lo.z, hi.z));
            return transform.localToWorldMatrix.MultiplyPoint3x4(c);
        }

        internal override bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(origin), d = w2l.MultiplyVector(dir); // t stays in world units
            Vector3 lo = m_Center - m_Size * 0.5f, hi = m_Center + m_Size * 0.5f;
            bool inside = o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z;
            if (inside || !PhysicsGeometry.RayAabb(o, d, lo, hi, maxDistance, out float t)) return false;
            Vector3 lp = o + d * t, rel = lp - m_Center, half = m_Size * 0.5f;
            // The face hit is the one the local point lies on.
            int axis = 0; float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float f = half[i] > 0f ? Math.Abs(rel[i]) / half[i] : 1f;
                if (f > best) { best = f; axis = i; }
            }
            Vector3 ln = Vector3.zero;
            ln[axis] = rel[axis] >= 0f ? 1f : -1f;
            hit.point = origin + dir * t;
            hit.normal = transform.TransformDirection(ln).normalized;
            hit.distance = t;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal Vector3 WorldCenter => transform.TransformPoint(m_Center);
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * MaxAbs(s.x, s.y, s.z); } }

        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, Vector3.one * (2f * r)); } }

        internal override Vector3 ClosestPointConvex(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }

        internal override bool OverlapsCapsule(Vector3 p, Vector3 q, float radius) => CapsuleCollider.CapsulesOverlap(p, q, radius, WorldCenter, WorldCenter, WorldRadius);
        internal override void CapsuleContacts(Vector3 p, Vector3 q, float radius, List<CapsuleContact> contacts)
            => CapsuleCollider.AddCapsuleContact(p, q, radius, WorldCenter, WorldCenter, WorldRadius, contacts);

        internal override bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = WorldCenter;
            if (!PhysicsGeometry.RaySphere(origin, dir, c, WorldRadius, out float t) || t > maxDistance) return false;
            hit.point = origin + dir * t;
            hit.normal = (hit.point - c).normalized;
            hit.distance = t;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        /// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal void WorldCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = m_Direction == 0 ? Vector3.right : m_Direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = Math.Abs(s[Mathf.Clamp(m_Direction, 0, 2)]);
            r = m_Radius * (m_Direction == 0 ? MaxAbs(s.y, s.z) : m_Direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Math.Max(0f, m_Height * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(m_Center), up = transform.TransformDirection(axis).normalized;
            a = c - up * half; b = c + up * half;
        }

        public override Bounds bounds { get { WorldCapsule(out var a, out var b, out var r); return CapsuleBounds(a, b, r); } }

        internal override Vector3 ClosestPointConvex(Vector3 p) { WorldCapsule(out var a, out var b, out var r); return ClosestOnCapsule(p, a, b, r); }
        internal override bool OverlapsCapsule(Vector3 p, Vector3 q, float radius) { WorldCapsule(out var a, out var b, out var r); return CapsulesOverlap(p, q, radius, a, b, r); }
        internal override void CapsuleContacts(Vector3 p, Vector3 q, float radius, List<CapsuleContact> contacts) { WorldCapsule(out var a, out var b, out var r); AddCapsuleContact(p, q, radius, a, b, r, contacts); }
        internal override bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) { WorldCapsule(out var a, out var b, out var r); return RaycastCapsule(origin, dir, maxDistance, a, b, r, out hit); }

        // ---- capsule shape helpers, shared with CharacterController
        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
        {
            var bb = new Bounds(a, Vector3.one * (2f * r));
            bb.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
            return bb;
        }

        internal static Vector3 ClosestOnCapsule(Vector3 p, Vector3 a, Vector3 b, float r)
        {
            Vector3 s = PhysicsGeometry.ClosestPointOnSegment(p, a, b), d = p - s;
            return d.sqrMagnitude <= r * r ? p : s + d.normalized * r;
        }

        internal static bool CapsulesOverlap(Vector3 p, Vector3 q, float radius, Vector3 a, Vector3 b, float r)
        {
            float rr = r + radius;
            return PhysicsGeometry.ClosestSegmentSegment(p, q, a, b, out _, out _) <= rr * rr;
        }

        internal static void AddCapsuleContact(Vector3 p, Vector3 q, float radius, Vector3 a, Vector3 b, float r, List<CapsuleContact> contacts)
        {
            PhysicsGeometry.ClosestSegmentSegment(p, q, a, b, out Vector3 s, out Vector3 o);
            Vector3 d = s - o;
            float dist = d.magnitude;
            if (dist >= r + radius) return;
            Vector3 n = dist > 1e-5f ? d / dist : Vector3.up;
            contacts.Add(new CapsuleContact { point = o + n * r, normal = n, depth = r + radius - dist });
        }

        internal static bool RaycastCapsule(Vector3 origin, Vector3 dir, float maxDistance, Vector3 a, Vector3 b, float r, out RaycastHit hit)
        {
            hit = default;
            if (!PhysicsGeometry.RayCapsule(origin, dir, a, b, r, out float t, out Vector3 n) || t > maxDistance) return false;
            hit.point = origin + dir * t;
            hit.normal = n;
            hit.distance = t;
            return true;
        }
    }

    /// <summary>
    /// The mesh's triangles in world space, one-sided like the engine's default (a ray hits a triangle only from the
    /// side Cross(b - a, c - a) points to). The world triangles and their tree are cached and rebuilt when the
    /// mesh is (re)assigned, its data changes, or the transform moves. A convex mesh collider is treated as its
    /// triangles too (not as their convex hull).
    /// </summary>
    public class MeshCollider : Collider
    {
        Mesh m_SharedMesh;
        bool m_MeshAssigned;

        [NonSerialized] TriangleTree m_Tree;
        [NonSerialized] Mesh m_TreeMesh;
        [NonSerialized] int m_TreeVersion = -1;
        [NonSerialized] Matrix4x4 m_TreeMatrix;

        /// <summary>Until assigned, the mesh of the object's MeshFilter (the engine picks it up when the collider is added).</summary>
        public Mesh sharedMesh
        {
            get
            {
                // The MeshFilter's mesh is read at the first get, not when the collider is added
                // as in Unity, so a mesh put on the filter between those two moments is picked up
                // here.
                if (!m_MeshAssigned && m_GameObject != null)
                {
                    m_MeshAssigned = true;
                    var filter = GetComponent<MeshFilter>();
                    m_SharedMesh = filter != null ? filter.sharedMesh : null;
                }
                return m_SharedMesh;
            }
            set { m_SharedMesh = value; m_MeshAssigned = true; m_Tree = null; }
        }

        internal TriangleTree Tree
        {
            get
            {
                Mesh mesh = sharedMesh;
                if (mesh == null) { m_Tree = null; return null; }
                Matrix4x4 m = transform.localToWorldMatrix;
                if (m_Tree != null && ReferenceEquals(m_TreeMesh, mesh) && m_TreeVersion == mesh.m_Version && m_TreeMatrix == m) return m_Tree;
                Vector3[] local = mesh.m_Vertices;
                int[] tris = mesh.AllIndices();
                var world = new List<Vector3>(tris.Length);
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    if (tris[i] >= local.Length || tris[i + 1] >= local.Length || tris[i + 2] >= local.Length) continue; // stale indices
                    for (int k = 0; k < 3; k++) world.Add(m.MultiplyPoint3x4(local[tris[i + k]]));
                }
                m_Tree = new TriangleTree(world.ToArray());
                m_TreeMesh = mesh; m_TreeVersion = mesh.m_Version; m_TreeMatrix = m;
                return m_Tree;
            }
        }

        public override Bounds bounds
        {
            get
            {
                TriangleTree tree = Tree;
                if (tree == null || tree.TriangleCount == 0) return new Bounds(transform.position, Vector3.zero);
                var bb = new Bounds();
                bb.SetMinMax(tree.min, tree.max);
                return bb;
            }
        }

        internal override bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            TriangleTree tree = Tree;
            if (tree == null || !tree.Raycast(origin, dir, maxDistance, Physics.queriesHitBackfaces, out float t, out int tri, out float u, out float v))
                return false;
            Vector3 a = tree.verts[3 * tri], b = tree.verts[3 * tri + 1], c = tree.verts[3 * tri + 2];
            hit.point = origin + dir * t;
            hit.normal = Vector3.Cross(b - a, c - a).normalized;
            hit.distance = t;
            hit.triangleIndex = tri;
            hit.barycentricCoordinate = new Vector3(1f - u - v, u, v);
            return true;
        }

        internal override Vector3 ClosestPointConvex(Vector3 p)
        {
            TriangleTree tree = Tree;
            if (tree == null || tree.TriangleCount == 0) return p;
            Vector3 best = p; float bestD = float.PositiveInfinity;
            for (int t = 0; t < tree.TriangleCount; t++)
            {
                Vector3 q = PhysicsGeometry.ClosestPointOnTriangle(p, tree.verts[3 * t], tree.verts[3 * t + 1], tree.verts[3 * t + 2]);
                float d = (q - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }

        /// <summary>Any triangle within radius of the segment (the surface only, as the engine does for concave meshes).</summary>
        internal override bool OverlapsCapsule(Vector3 a, Vector3 b, float radius)
        {
            TriangleTree tree = Tree;
            if (tree == null) return false;
            bool found = false;
            float r2 = radius * radius;
            Vector3 pad = Vector3.one * radius;
            tree.Query(Vector3.Min(a, b) - pad, Vector3.Max(a, b) + pad, t =>
            {
                if (!found && PhysicsGeometry.ClosestSegmentTriangle(a, b, tree.verts[3 * t], tree.verts[3 * t + 1], tree.verts[3 * t + 2], out _, out _) <= r2)
                    found = true;
            });
            return found;
        }

        /// <summary>Contacts from the front side of the triangles; a capsule behind a triangle is not pushed through it.</summary>
        internal override void CapsuleContacts(Vector3 a, Vector3 b, float radius, List<CapsuleContact> contacts)
        {
            TriangleTree tree = Tree;
            if (tree == null) return;
            Vector3 pad = Vector3.one * radius;
            tree.Query(Vector3.Min(a, b) - pad, Vector3.Max(a, b) + pad, t =>
            {
                Vector3 v0 = tree.verts[3 * t], v1 = tree.verts[3 * t + 1], v2 = tree.verts[3 * t + 2];
                Vector3 n = Vector3.Cross(v1 - v0, v2 - v0);
                if (n.sqrMagnitude < 1e-20f) return;
                n = n.normalized;
                float d2 = PhysicsGeometry.ClosestSegmentTriangle(a, b, v0, v1, v2, out Vector3 s, out Vector3 q);
                if (d2 >= radius * radius) return;
                if (d2 < 1e-10f)
                {
                    // The axis crosses the triangle: push out in front by the part of the axis behind it.
                    float behind = -Math.Min(Vector3.Dot(a - v0, n), Vector3.Dot(b - v0, n));
                    contacts.Add(new CapsuleContact { point = q, normal = n, depth = radius + Math.Max(0f, behind) });
                    return;
                }
                if (Vector3.Dot(s - v0, n) < 0f) return; // behind the surface
                float dist = (float)Math.Sqrt(d2);
                contacts.Add(new CapsuleContact { point = q, normal = (s - q) / dist, depth = radius - dist });
            });
        }
    }
}
