using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Grows a <see cref="CaveNetworkGraph"/> from a <see cref="CaveNetworkParams"/> and bakes it into carve
    /// operations. Nodes sit in the cells of a grid one tunnel step wide, stacked in levels between the
    /// surface and the floor; a cell holds one node at most, which keeps parallel tunnels apart.
    /// </summary>
    internal static class CaveNetworkBuilder
    {
        // The eight grid directions in turning order, so heading ± 1 is a 45° turn.
        static readonly int[] DirX = { 1, 1, 0, -1, -1, -1, 0, 1 };
        static readonly int[] DirZ = { 0, 1, 1, 1, 0, -1, -1, -1 };

        struct Tip { public int node, heading, stepsLeft; }   // stepsLeft < 0: grows until blocked

        public static CaveNetworkGraph Build(CaveNetworkParams p, System.Random rng)
        {
            var g = new CaveNetworkGraph();
            // 3.2 widest radii per step leaves more than a radius of rock between neighbouring tunnels.
            float step = Mathf.Max(4f, p.tunnelRadius.y * 3.2f);
            int cellsX = Mathf.Max(1, Mathf.FloorToInt((p.maxXZ.x - p.minXZ.x) / step));
            int cellsZ = Mathf.Max(1, Mathf.FloorToInt((p.maxXZ.y - p.minXZ.y) / step));
            // The grid is centred in the extent; cell (0,0)'s centre is half a step in.
            Vector2 mid = (p.minXZ + p.maxXZ) * 0.5f;
            Vector2 origin = mid - new Vector2(cellsX - 1, cellsZ - 1) * (step * 0.5f);
            // As many levels as fit a step apart under the middle of the world; each column spreads them
            // from its top to its bottom.
            int levels = 1 + Mathf.Max(0, Mathf.FloorToInt((Top(p, mid.x, mid.y) - Bottom(p, mid.x, mid.y)) / step));
            int target = Mathf.Min(p.maxNodes, Mathf.Max(2, Mathf.RoundToInt(p.coverage * cellsX * cellsZ * levels)));
            if (target <= 0) return g;

            var cells = new Dictionary<int, int>();        // cell key -> node
            var cellOf = new List<Vector3Int>();            // node -> (x, level, z) cell
            var linked = new HashSet<long>();
            var degree = new List<int>();
            int Key(int x, int l, int z) => (l * cellsZ + z) * cellsX + x;
            bool InGrid(int x, int l, int z) => x >= 0 && z >= 0 && x < cellsX && z < cellsZ && l >= 0 && l < levels;
            bool Free(int x, int l, int z) => InGrid(x, l, z) && !cells.ContainsKey(Key(x, l, z));

            int AddNode(int x, int l, int z, Vector2 xz)
            {
                float t = levels == 1 ? 0.5f : (float)l / (levels - 1);
                float y = Mathf.Lerp(Top(p, xz.x, xz.y), Bottom(p, xz.x, xz.y), t);
                g.nodes.Add(new CaveNetworkNode { position = new Vector3(xz.x, y, xz.y), level = l });
                cells[Key(x, l, z)] = g.nodes.Count - 1;
                cellOf.Add(new Vector3Int(x, l, z));
                degree.Add(0);
                return g.nodes.Count - 1;
            }
            // Winding routes leave the cell centres, so the tunnels bend instead of following the grid.
            Vector2 CellXZ(int x, int z) => origin + new Vector2(x, z) * step
                + new Vector2(Jitter(rng), Jitter(rng)) * (p.routeComplexity * 0.3f * step);
            bool AddEdge(int a, int b, bool vertical)
            {
                if (!linked.Add(Mathf.Min(a, b) * 100000L + Mathf.Max(a, b))) return false;
                g.edges.Add(new CaveNetworkEdge { a = a, b = b, vertical = vertical, radius = Range(p.tunnelRadius, rng) });
                degree[a]++; degree[b]++;
                return true;
            }
            bool TryStep(ref Tip tip)
            {
                Vector3Int c = cellOf[tip.node];
                int dl = 0;
                if (levels > 1)
                {
                    int toward = c.y == 0 ? 1 : c.y == levels - 1 ? -1 : (rng.Next(2) == 0 ? 1 : -1);
                    // A shaft drops (or climbs) straight to the cell below (above): same x and z.
                    if (rng.NextDouble() < p.verticality * 0.35f && Free(c.x, c.y + toward, c.z))
                    {
                        Vector3 from = g.nodes[tip.node].position;
                        int shaftEnd = AddNode(c.x, c.y + toward, c.z, new Vector2(from.x, from.z));
                        AddEdge(tip.node, shaftEnd, true);
                        tip.node = shaftEnd;
                        return true;
                    }
                    // Otherwise levels are joined by tunnels sloping to a neighbouring cell, so a network
                    // without shafts still reaches every level.
                    if (rng.NextDouble() < 0.12) dl = toward;
                }
                int turn = rng.NextDouble() < p.routeComplexity ? (rng.Next(2) == 0 ? -1 : 1) * (1 + rng.Next(2)) : 0;
                // The chosen heading first, then ever wider turns to either side (never straight back).
                for (int k = 0; k < 7; k++)
                {
                    int h = (tip.heading + turn + ((k & 1) == 1 ? -(k + 1) / 2 : k / 2) + 16) % 8;
                    int x = c.x + DirX[h], z = c.z + DirZ[h];
                    if (!Free(x, c.y + dl, z)) continue;
                    int next = AddNode(x, c.y + dl, z, CellXZ(x, z));
                    AddEdge(tip.node, next, false);
                    tip.node = next;
                    tip.heading = h;
                    return true;
                }
                return false;
            }
            void LinkNeighbour(int n)
            {
                Vector3Int c = cellOf[n];
                int start = rng.Next(8);
                for (int k = 0; k < 8; k++)
                {
                    int h = (start + k) % 8;
                    int x = c.x + DirX[h], z = c.z + DirZ[h];
                    if (InGrid(x, c.y, z) && cells.TryGetValue(Key(x, c.y, z), out int m) && AddEdge(n, m, false))
                        return;
                }
            }

            // Growth starts in a random cell of the top level and runs depth-first, so branches become
            // long tunnels; every node joins by an edge to one already there, so the network is connected.
            int sx = rng.Next(cellsX), sz = rng.Next(cellsZ);
            var tips = new List<Tip> { new Tip { node = AddNode(sx, 0, sz, CellXZ(sx, sz)), heading = rng.Next(8), stepsLeft = -1 } };
            for (int guard = 0; g.nodes.Count < target && guard < target * 40; guard++)
            {
                // A branch leaves an existing node (making it a junction); with no tip left, it is the only way on.
                if (tips.Count == 0 || rng.NextDouble() < p.junctions * 0.3f)
                    tips.Add(new Tip
                    {
                        node = rng.Next(g.nodes.Count), heading = rng.Next(8),
                        stepsLeft = rng.NextDouble() < p.deadEndChance ? 1 + rng.Next(3) : -1,
                    });
                int t = tips.Count - 1;
                Tip tip = tips[t];
                if (TryStep(ref tip))
                {
                    if (tip.stepsLeft > 0 && --tip.stepsLeft == 0) tips.RemoveAt(t);   // a dead-end branch stops short
                    else tips[t] = tip;
                }
                else
                {
                    tips.RemoveAt(t);
                    // A blocked branch that is not meant to dead-end runs on into a neighbour, closing a loop.
                    if (tip.stepsLeft < 0 && degree[tip.node] == 1) LinkNeighbour(tip.node);
                }
            }

            // Extra loops between neighbouring nodes of a level.
            for (int i = 0; i < g.nodes.Count; i++)
                if (rng.NextDouble() < p.density * 0.5f) LinkNeighbour(i);

            // A node carves as wide as the widest tunnel meeting it, unless it becomes a chamber.
            var width = new float[g.nodes.Count];
            foreach (var e in g.edges) { width[e.a] = Mathf.Max(width[e.a], e.radius); width[e.b] = Mathf.Max(width[e.b], e.radius); }
            for (int i = 0; i < g.nodes.Count; i++)
            {
                var n = g.nodes[i];
                bool chamber = rng.NextDouble() < p.chamberChance;
                n.type = chamber ? CaveNodeType.Chamber : degree[i] <= 1 ? CaveNodeType.DeadEnd
                    : degree[i] >= 3 ? CaveNodeType.Junction : CaveNodeType.Tunnel;
                n.radius = chamber ? Range(p.chamberRadius, rng) : width[i];
                g.nodes[i] = n;
            }
            return g;
        }

        /// <summary>
        /// The network's carving: slices of each edge's cross-section from end to end (horizontal edges take
        /// one of the profiles, shafts the shaft profile), and a sphere per chamber node when carveChambers.
        /// </summary>
        public static List<LandscapeDeformOperation> Bake(CaveNetworkGraph g, in CaveNetworkParams p, System.Random rng)
        {
            var ops = new List<LandscapeDeformOperation>();
            foreach (var e in g.edges)
            {
                Vector3 a = g.nodes[e.a].position, b = g.nodes[e.b].position;
                TunnelProfile profile = e.vertical ? p.shaftProfile : p.profiles[rng.Next(p.profiles.Length)];
                Vector3 dir = (b - a).normalized;
                // A tunnel's cross-section stands upright; a shaft's lies flat, across the drop.
                Vector3 side = e.vertical ? Vector3.right : Vector3.Cross(Vector3.up, dir).normalized;
                Vector3 up = e.vertical ? Vector3.forward : Vector3.Cross(dir, side);
                // Slices 0.8 radii apart overlap enough to leave a smooth bore.
                int slices = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / (e.radius * 0.8f)));
                for (int s = 0; s <= slices; s++)
                    profile.AppendSlice(ops, Vector3.Lerp(a, b, (float)s / slices), side, up, e.radius, p.wallNoise, rng);
            }
            if (p.carveChambers)
                foreach (var n in g.nodes)
                    if (n.type == CaveNodeType.Chamber)
                        ops.Add(TunnelProfile.CarveSphere(n.position, n.radius, p.wallNoise));
            return ops;
        }

        // The network stays topMargin under the surface (the world's top without a surface)...
        static float Top(in CaveNetworkParams p, float x, float z) => (p.surfaceY != null ? p.surfaceY(x, z) : p.fallbackTopY) - p.topMargin;

        // ...and at most depth below it, never under the floor.
        static float Bottom(in CaveNetworkParams p, float x, float z)
        {
            float surface = p.surfaceY != null ? p.surfaceY(x, z) : p.fallbackTopY;
            return Mathf.Min(Top(p, x, z), Mathf.Max(p.floorY, surface - p.depth));
        }

        static float Range(Vector2 range, System.Random rng) => Mathf.Lerp(range.x, range.y, (float)rng.NextDouble());
        static float Jitter(System.Random rng) => (float)rng.NextDouble() * 2f - 1f;
    }
}
