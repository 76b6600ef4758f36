// Stand-in for the Unity engine API (not the engine): Physics queries, RaycastHit, Rigidbody, QueryTriggerInteraction, CollisionFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Flags]
    public enum CollisionFlags
    {
        None = 0, Sides = 1, Above = 2, Below = 4,
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        /// <summary>The triangle hit on a MeshCollider, else -1.</summary>
        public int triangleIndex { get; internal set; }
        public Collider collider { get; internal set; }
    }

    /// <summary>Stores its velocities; there is no simulation.</summary>
    public class Rigidbody : Component
    {
        Vector3 m_Velocity, m_AngularVelocity;

        public Vector3 linearVelocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
    }

    /// <summary>Queries against the enabled colliders of the scene's active objects, read live each call.</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// This starts true here regardless of any project settings. In Unity, the starting value
        /// comes from the project's physics settings, whose default is also true.
        /// </summary>
        public static bool queriesHitTriggers { get; set; } = true;
        /// <summary>
        /// This starts false here regardless of any project settings. In Unity, the starting value
        /// comes from the project's physics settings, whose default is also false.
        /// </summary>
        public static bool queriesHitBackfaces { get; set; } = false;

        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();

        /// <summary>Transforms are read live, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            var key = Key(collider1, collider2);
            if (ignore) s_Ignored.Add(key); else s_Ignored.Remove(key);
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
            => collider1 != null && collider2 != null && s_Ignored.Contains(Key(collider1, collider2));
        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // ---- Raycast
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Closest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Closest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Closest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Closest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        /// <summary>One hit per collider, in no particular order (as the engine).</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Unsorted hits, one per collider; those beyond the buffer's length are dropped.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // ---- Overlap
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Overlap(point0, point1, radius, layerMask, queryTriggerInteraction), results);

        // ---- internals
        /// <summary>The enabled colliders of active objects that the mask and trigger rule let through.</summary>
        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<Collider>();
            // Colliders and their transforms are read at call time, so a collider moved this frame
            // is found at its new place at once. In Unity, when automatic transform syncing is
            // off, queries see the physics scene as of the last SyncTransforms call or simulation
            // step.
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (c == null || !c.enabled || c.gameObject == null) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                list.Add(c);
            }
            return list;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero || maxDistance < 0f || float.IsNaN(maxDistance)) return hits;
            foreach (Collider c in Candidates(layerMask, query))
            {
                if (!c.RaycastWorld(origin, dir, maxDistance, out RaycastHit hit)) continue;
                hit.collider = c;
                if (!(c is MeshCollider)) hit.triangleIndex = -1;
                hits.Add(hit);
            }
            return hits;
        }

        static bool Closest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool found = false;
            foreach (RaycastHit hit in CastAll(origin, direction, maxDistance, layerMask, query))
                if (!found || hit.distance < hitInfo.distance) { hitInfo = hit; found = true; }
            return found;
        }

        static List<Collider> Overlap(Vector3 a, Vector3 b, float radius, int layerMask, QueryTriggerInteraction query)
        {
            var found = new List<Collider>();
            Bounds box = CapsuleCollider.CapsuleBounds(a, b, radius);
            foreach (Collider c in Candidates(layerMask, query))
                if (c.bounds.Intersects(box) && c.OverlapsCapsule(a, b, radius)) found.Add(c);
            return found;
        }

        static int Fill(List<Collider> found, Collider[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
    }
}
