// Stand-in for the Unity engine API (not the engine): geometry helpers of the physics stand-in (closest points, ray tests, triangle BVH).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Closest-point and intersection routines shared by the colliders (not engine API).</summary>
    internal static class PhysicsGeometry
    {
        public static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        /// <summary>Closest points between segments p1q1 and p2q2 (Ericson, Real-Time Collision Detection 5.1.9).</summary>
        public static float ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) { c1 = p1; c2 = p2; return (c1 - c2).sqrMagnitude; }
            if (a <= eps) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).sqrMagnitude;
        }

        /// <summary>Closest point on triangle abc to p (Ericson 5.1.5).</summary>
        public static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>Closest points between segment pq and triangle abc; returns the squared distance.</summary>
        public static float ClosestSegmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 onSeg, out Vector3 onTri)
        {
            // The segment crossing the triangle gives distance 0.
            Vector3 n = Vector3.Cross(b - a, c - a);
            float dp = Vector3.Dot(p - a, n), dq = Vector3.Dot(q - a, n);
            if ((dp <= 0f && dq >= 0f) || (dp >= 0f && dq <= 0f))
            {
                float denom = dp - dq;
                if (denom != 0f)
                {
                    Vector3 x = p + (q - p) * (dp / denom);
                    if (PointInTriangle(x, a, b, c, n)) { onSeg = onTri = x; return 0f; }
                }
            }
            onSeg = p; onTri = ClosestPointOnTriangle(p, a, b, c);
            float best = (onSeg - onTri).sqrMagnitude;
            Vector3 t = ClosestPointOnTriangle(q, a, b, c);
            float d = (q - t).sqrMagnitude;
            if (d < best) { best = d; onSeg = q; onTri = t; }
            TryEdge(p, q, a, b, ref best, ref onSeg, ref onTri);
            TryEdge(p, q, b, c, ref best, ref onSeg, ref onTri);
            TryEdge(p, q, c, a, ref best, ref onSeg, ref onTri);
            return best;
        }

        static void TryEdge(Vector3 p, Vector3 q, Vector3 e0, Vector3 e1, ref float best, ref Vector3 onSeg, ref Vector3 onTri)
        {
            float d = ClosestSegmentSegment(p, q, e0, e1, out Vector3 c1, out Vector3 c2);
            if (d < best) { best = d; onSeg = c1; onTri = c2; }
        }

        static bool PointInTriangle(Vector3 x, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            return Vector3.Dot(Vector3.Cross(b - a, x - a), n) >= 0f
                && Vector3.Dot(Vector3.Cross(c - b, x - b), n) >= 0f
                && Vector3.Dot(Vector3.Cross(a - c, x - c), n) >= 0f;
        }

        /// <summary>Ray (unit direction) against triangle abc, Möller–Trumbore. Front faces only unless twoSided;
        /// Unity's front face is the side Cross(b - a, c - a) points to.</summary>
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, bool twoSided, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p); // = -Dot(d, normal): positive when the ray meets the front side
            if (twoSided ? Math.Abs(det) < 1e-12f : det < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(s, e1);
            v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }

        /// <summary>Slab test; returns the entry distance (0 when the origin is inside) or false.</summary>
        public static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float tEnter)
        {
            float t0 = 0f, t1 = maxT;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-20f)
                {
                    if (oi < min[i] || oi > max[i]) { tEnter = 0f; return false; }
                    continue;
                }
                float inv = 1f / di, ta = (min[i] - oi) * inv, tb = (max[i] - oi) * inv;
                if (ta > tb) (ta, tb) = (tb, ta);
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) { tEnter = 0f; return false; }
            }
            tEnter = t0;
            return true;
        }

        /// <summary>Ray against a sphere from outside; false when the origin is inside.</summary>
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 center, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - center;
            float c = m.sqrMagnitude - r * r;
            if (c <= 0f) return false;
            float b = Vector3.Dot(m, d);
            if (b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return true;
        }

        /// <summary>Ray against a capsule (segment a-b, radius r) from outside; false when the origin is inside.</summary>
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.up;
            if ((o - ClosestPointOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                // Infinite cylinder, then keep hits between the caps.
                Vector3 u = axis / len;
                Vector3 m = o - a;
                Vector3 dPerp = d - u * Vector3.Dot(d, u), mPerp = m - u * Vector3.Dot(m, u);
                float qa = dPerp.sqrMagnitude, qb = Vector3.Dot(mPerp, dPerp), qc = mPerp.sqrMagnitude - r * r;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / qa;
                    float h = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && h >= 0f && h <= len)
                    {
                        best = tc;
                        Vector3 pt = o + d * tc;
                        normal = (pt - (a + u * h)).normalized;
                    }
                }
            }
            if (RaySphere(o, d, a, r, out float ts) && ts < best) { best = ts; normal = (o + d * ts - a).normalized; }
            if (RaySphere(o, d, b, r, out ts) && ts < best) { best = ts; normal = (o + d * ts - b).normalized; }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            return true;
        }
    }

    /// <summary>World-space triangles of a mesh collider with a bounding-volume hierarchy (not engine API).</summary>
    internal sealed class TriangleTree
    {
        struct Node { public Vector3 min, max; public int start, count, right; } // leaf: count > 0; inner: left = index + 1

        public readonly Vector3[] verts;  // 3 per triangle, triangle i at 3i, world space
        public Vector3 min, max;
        readonly int[] order;             // triangle ids in leaf order
        readonly List<Node> nodes = new List<Node>();
        const int LeafSize = 8;

        public int TriangleCount => verts.Length / 3;

        public TriangleTree(Vector3[] worldVerts)
        {
            verts = worldVerts;
            int n = verts.Length / 3;
            order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            if (n == 0) { min = max = Vector3.zero; return; }
            var centroids = new Vector3[n];
            for (int i = 0; i < n; i++) centroids[i] = (verts[3 * i] + verts[3 * i + 1] + verts[3 * i + 2]) / 3f;
            Build(0, n, centroids);
            min = nodes[0].min; max = nodes[0].max;
        }

        int Build(int start, int count, Vector3[] centroids)
        {
            Vector3 lo = Vector3.positiveInfinity, hi = Vector3.negativeInfinity, clo = lo, chi = hi;
            for (int i = start; i < start + count; i++)
            {
                int t = order[i];
                for (int k = 0; k < 3; k++) { lo = Vector3.Min(lo, verts[3 * t + k]); hi = Vector3.Max(hi, verts[3 * t + k]); }
                clo = Vector3.Min(clo, centroids[t]); chi = Vector3.Max(chi, centroids[t]);
            }
            int index = nodes.Count;
            nodes.Add(new Node { min = lo, max = hi, start = start, count = count });
            if (count <= LeafSize) return index;
            Vector3 ext = chi - clo;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            var keys = new float[count];
            var ids = new int[count];
            for (int i = 0; i < count; i++) { ids[i] = order[start + i]; keys[i] = centroids[ids[i]][axis]; }
            Array.Sort(keys, ids);
            Array.Copy(ids, 0, order, start, count);
            int half = count / 2;
            Build(start, half, centroids);
            int right = Build(start + half, count - half, centroids);
            nodes[index] = new Node { min = lo, max = hi, start = start, count = 0, right = right };
            return index;
        }

        /// <summary>Nearest triangle hit along a unit-direction ray within maxT.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxT, bool twoSided, out float bestT, out int tri, out float bu, out float bv)
        {
            bestT = maxT; tri = -1; bu = bv = 0f;
            if (nodes.Count == 0) return false;
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                int index = stack.Pop();
                Node node = nodes[index];
                if (!PhysicsGeometry.RayAabb(o, d, node.min, node.max, bestT, out _)) continue;
                if (node.count == 0) { stack.Push(node.right); stack.Push(index + 1); continue; }
                for (int i = node.start; i < node.start + node.count; i++)
                {
                    int t = order[i];
                    if (PhysicsGeometry.RayTriangle(o, d, verts[3 * t], verts[3 * t + 1], verts[3 * t + 2], twoSided, out float dist, out float u, out float v)
                        && dist <= bestT)
                    { bestT = dist; tri = t; bu = u; bv = v; }
                }
            }
            return tri >= 0;
        }

        /// <summary>Calls visit for every triangle whose box overlaps [lo, hi].</summary>
        public void Query(Vector3 lo, Vector3 hi, Action<int> visit)
        {
            if (nodes.Count == 0) return;
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                int index = stack.Pop();
                Node node = nodes[index];
                if (node.max.x < lo.x || node.min.x > hi.x || node.max.y < lo.y || node.min.y > hi.y || node.max.z < lo.z || node.min.z > hi.z) continue;
                if (node.count == 0) { stack.Push(node.right); stack.Push(index + 1); continue; }
                for (int i = node.start; i < node.start + node.count; i++) visit(order[i]);
            }
        }
    }
}
