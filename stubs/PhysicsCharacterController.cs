// Stand-in for the Unity engine API (not the engine): CharacterController (an upright capsule moved by Move).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An upright capsule. Move sweeps the horizontal part of the motion, then the vertical part, in small
    /// steps, pushing the capsule out of the other solid colliders after each step (mesh triangles from their
    /// front side only). Walkable ground (within slopeLimit) lifts the capsule straight up, so it stands on slopes
    /// without sliding and walks up them; steeper surfaces push it back along their normal. Not modelled:
    /// stepOffset, skinWidth, sliding down steep slopes.
    /// </summary>
    public class CharacterController : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        float m_SlopeLimit = 45f;
        float m_MinMoveDistance = 0.001f;

        [NonSerialized] bool m_IsGrounded;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        /// <summary>Whether the last Move touched ground below.</summary>
        public bool isGrounded => m_IsGrounded;

        internal void WorldCapsule(out Vector3 a, out Vector3 b, out float r) => WorldCapsuleAt(transform.position, out a, out b, out r);

        void WorldCapsuleAt(Vector3 position, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = m_Radius * MaxAbs(s.x, s.z);
            float half = Math.Max(0f, m_Height * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(m_Center) - transform.position + position;
            a = c - Vector3.up * half; b = c + Vector3.up * half;
        }

        public override Bounds bounds { get { WorldCapsule(out var a, out var b, out var r); return CapsuleCollider.CapsuleBounds(a, b, r); } }
        internal override Vector3 ClosestPointConvex(Vector3 p) { WorldCapsule(out var a, out var b, out var r); return CapsuleCollider.ClosestOnCapsule(p, a, b, r); }
        internal override bool OverlapsCapsule(Vector3 p, Vector3 q, float radius) { WorldCapsule(out var a, out var b, out var r); return CapsuleCollider.CapsulesOverlap(p, q, radius, a, b, r); }
        internal override void CapsuleContacts(Vector3 p, Vector3 q, float radius, List<CapsuleContact> contacts)
        { WorldCapsule(out var a, out var b, out var r); CapsuleCollider.AddCapsuleContact(p, q, radius, a, b, r, contacts); }
        internal override bool RaycastWorld(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        { WorldCapsule(out var a, out var b, out var r); return CapsuleCollider.RaycastCapsule(origin, dir, maxDistance, a, b, r, out hit); }

        /// <summary>Moves by motion, stopped by the solid colliders around; returns which sides were touched.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            var flags = CollisionFlags.None;
            if (motion.sqrMagnitude >= m_MinMoveDistance * m_MinMoveDistance)
            {
                WorldCapsuleAt(start, out Vector3 a, out Vector3 b, out float r);
                Bounds sweep = CapsuleCollider.CapsuleBounds(a, b, r);
                sweep.Encapsulate(CapsuleCollider.CapsuleBounds(a + motion, b + motion, r));
                sweep.Expand(0.1f);
                List<Collider> obstacles = Obstacles(sweep);

                Vector3 pos = Sweep(start, new Vector3(motion.x, 0f, motion.z), obstacles, ref flags);
                pos = Sweep(pos, new Vector3(0f, motion.y, 0f), obstacles, ref flags);
                transform.position = pos;
            }
            m_IsGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        /// <summary>Solid colliders near the sweep, except this body's own hierarchy and ignored pairs.</summary>
        List<Collider> Obstacles(Bounds sweep)
        {
            var list = new List<Collider>();
            foreach (Collider c in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (ReferenceEquals(c, this) || c.transform.IsChildOf(transform) || Physics.GetIgnoreCollision(this, c)) continue;
                if (c.bounds.Intersects(sweep)) list.Add(c);
            }
            return list;
        }

        Vector3 Sweep(Vector3 pos, Vector3 delta, List<Collider> obstacles, ref CollisionFlags flags)
        {
            float len = delta.magnitude;
            if (len <= 0f) return pos;
            WorldCapsuleAt(pos, out _, out _, out float r);
            int steps = Mathf.Clamp(Mathf.CeilToInt(len / Math.Max(0.01f, r * 0.25f)), 1, 512);
            Vector3 step = delta / steps;
            for (int i = 0; i < steps; i++) pos = Resolve(pos + step, obstacles, ref flags);
            return pos;
        }

        Vector3 Resolve(Vector3 pos, List<Collider> obstacles, ref CollisionFlags flags)
        {
            var contacts = new List<CapsuleContact>();
            float walkable = Mathf.Cos(m_SlopeLimit * Mathf.Deg2Rad);
            for (int iter = 0; iter < 8; iter++)
            {
                WorldCapsuleAt(pos, out Vector3 a, out Vector3 b, out float r);
                contacts.Clear();
                foreach (Collider c in obstacles) c.CapsuleContacts(a, b, r, contacts);
                int deepest = -1;
                for (int i = 0; i < contacts.Count; i++)
                    if (contacts[i].depth > 1e-5f && (deepest < 0 || contacts[i].depth > contacts[deepest].depth)) deepest = i;
                if (deepest < 0) break;

                CapsuleContact contact = contacts[deepest];
                if (contact.normal.y > 0.01f) flags |= CollisionFlags.Below;
                else if (contact.normal.y < -0.01f) flags |= CollisionFlags.Above;
                else flags |= CollisionFlags.Sides;
                // Walkable ground lifts the body straight up, so it neither slides down slopes nor slows going up them.
                pos += contact.normal.y >= walkable ? Vector3.up * (contact.depth / contact.normal.y) : contact.normal * contact.depth;
            }
            return pos;
        }
    }
}
