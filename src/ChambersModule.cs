using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Rooms at the network's chamber nodes, each carved with its <see cref="ChamberShape"/> and given a
    /// <see cref="ChamberCategory"/> that biomes may claim. Rebuilt by <see cref="CaveNetworkModule.GenerateNetwork"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CaveNetworkModule))]
    public sealed class ChambersModule : MonoBehaviour
    {
        [SerializeField, HideInInspector] private List<CaveRoom> rooms = new List<CaveRoom>();
        [SerializeField, HideInInspector] private List<LandscapeDeformOperation> bakedChambers = new List<LandscapeDeformOperation>();

        /// <summary>Rooms built by the last network generate, one per chamber node.</summary>
        public IReadOnlyList<CaveRoom> Rooms => rooms;

        /// <summary>The carve ops of the rooms, in application order.</summary>
        public IReadOnlyList<LandscapeDeformOperation> BakedChambers => bakedChambers;

        /// <summary>
        /// A room per chamber node of <paramref name="graph"/>, with its shape, category and carving, kept a metre
        /// inside the world's floor and sides (from <paramref name="worldMin"/> to <paramref name="worldMaxXZ"/>).
        /// </summary>
        internal void Rebuild(CaveNetworkGraph graph, float wallNoise, System.Random rng, Vector3 worldMin, Vector2 worldMaxXZ)
        {
            rooms.Clear();
            bakedChambers.Clear();
            int maxLevel = 0, start = -1;
            foreach (var n in graph.nodes) maxLevel = Mathf.Max(maxLevel, n.level);
            for (int i = 0; i < graph.NodeCount; i++)
            {
                var n = graph.nodes[i];
                if (n.type != CaveNodeType.Chamber) continue;
                var shape = (ChamberShape)rng.Next(5);
                // A pit drops toward the level below, so the deepest level has none (it would break the floor).
                if (shape == ChamberShape.Pit && n.level == maxLevel) shape = ChamberShape.Cavern;
                var room = new CaveRoom { center = n.position, radius = n.radius, shape = shape, node = i };
                room.category = Categorize(room, maxLevel > 0 && n.level == maxLevel, rng);
                // The shallowest room is where a player starts.
                if (start < 0 || n.position.y > rooms[start].center.y) start = rooms.Count;
                room.radius = Carve(room, wallNoise, rng, worldMin, worldMaxXZ);
                rooms.Add(room);
            }
            if (start >= 0)
            {
                var first = rooms[start];
                first.category = ChamberCategory.StartZone;
                rooms[start] = first;
            }
        }

        static ChamberCategory Categorize(in CaveRoom room, bool deepest, System.Random rng)
        {
            switch (room.shape)
            {
                case ChamberShape.Hall:
                case ChamberShape.Fissure: return ChamberCategory.Hall;
                case ChamberShape.Pit: return ChamberCategory.ResourceRoom;
            }
            // Domes and caverns: the deepest level runs hot or crystalline; elsewhere a coin picks an open
            // arena or a tucked-away grotto, or leaves the room general.
            if (deepest) return rng.Next(2) == 0 ? ChamberCategory.LavaChamber : ChamberCategory.CrystalGrotto;
            switch (rng.Next(3))
            {
                case 0: return room.shape == ChamberShape.Dome ? ChamberCategory.Arena : ChamberCategory.Grotto;
                case 1: return ChamberCategory.General;
                default: return room.shape == ChamberShape.Dome ? ChamberCategory.General : ChamberCategory.Grotto;
            }
        }

        // The shape's form as carve spheres: offsets along a random horizontal axis, across it and up, and
        // each sphere's radius, as fractions of the room's radius. Returns the radius carved.
        float Carve(CaveRoom room, float wallNoise, System.Random rng, Vector3 worldMin, Vector2 worldMaxXZ)
        {
            float yaw = (float)rng.NextDouble() * Mathf.PI;
            Vector3 along = new Vector3(Mathf.Cos(yaw), 0f, Mathf.Sin(yaw)), across = new Vector3(-along.z, 0f, along.x);
            var form = new List<Vector4>();
            void Add(float a, float c, float up, float radius) => form.Add(new Vector4(a, c, up, radius));
            LandscapeDeformOperation Sphere(Vector4 f, float r)
                => TunnelProfile.CarveSphere(room.center + (along * f.x + across * f.y + Vector3.up * f.z) * r, f.w * r, wallNoise);
            bool Clear(LandscapeDeformOperation op)
            {
                float reach = op.Reach + 1f;
                return op.center.y - reach >= worldMin.y && op.center.x - reach >= worldMin.x && op.center.z - reach >= worldMin.z
                    && op.center.x + reach <= worldMaxXZ.x && op.center.z + reach <= worldMaxXZ.y;
            }

            switch (room.shape)
            {
                case ChamberShape.Dome:
                    // A high round vault over a ring that widens the floor.
                    Add(0f, 0f, 0.15f, 1f);
                    for (int i = 0; i < 4; i++)
                        Add(Mathf.Cos(i * Mathf.PI * 0.5f) * 0.55f, Mathf.Sin(i * Mathf.PI * 0.5f) * 0.55f, -0.3f, 0.65f);
                    break;
                case ChamberShape.Hall:
                    // Long and lower than wide: a row of spheres three radii long.
                    for (int i = -2; i <= 2; i++) Add(i * 0.7f, 0f, 0f, 0.75f);
                    break;
                case ChamberShape.Pit:
                    // A room over a shaft dropping two and a half radii.
                    Add(0f, 0f, 0f, 0.8f);
                    for (int i = 1; i <= 4; i++) Add(0f, 0f, -0.6f * i, 0.55f);
                    break;
                case ChamberShape.Fissure:
                    // A tall, narrow crack: thin spheres in a wall three radii long and one and a half high.
                    for (int i = -2; i <= 2; i++)
                        for (int j = -1; j <= 1; j++) Add(i * 0.7f, 0f, j * 0.5f, 0.35f);
                    break;
                default:
                    // Cavern: a compact, lumpy cluster.
                    Add(0f, 0f, 0f, 0.8f);
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3 o = SamplingUtility.InsideUnitSphere(rng) * 0.6f;
                        Add(o.x, o.z, o.y * 0.5f, 0.5f + (float)rng.NextDouble() * 0.35f);
                    }
                    break;
            }

            // A room whose carving (wall noise and soft rim included) would come within a metre of the world's
            // floor or sides is carved smaller until it doesn't, down to half a metre.
            float carved = room.radius;
            while (carved > 0.5f && !form.TrueForAll(f => Clear(Sphere(f, carved)))) carved *= 0.95f;
            foreach (var f in form) bakedChambers.Add(Sphere(f, carved));
            return carved;
        }
    }
}
