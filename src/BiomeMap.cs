using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Space-filling biome partition for the cave system. Zone seeds are spread by
    /// farthest-point sampling over the room graph (depth-aware — normalized graph
    /// level when available, world Y as fallback) and every world point belongs to the
    /// NEAREST seed, so the whole cave is claimed by a handful of consistent,
    /// contiguous biomes rather than fragmenting arbitrarily.
    /// </summary>
    public static class BiomeMap
    {
        /// <summary>
        /// Build up to <paramref name="zoneCount"/> zones across the profile library,
        /// weighted by each profile's depth preference at the seed depth. Rooms that a
        /// profile <c>Claims</c> additionally seed that profile (capped so the budget
        /// stays sane). Returns an empty list when no profiles are usable.
        /// </summary>
        public static List<BiomeZone> Assign(
            CaveNetworkGraph graph,
            IReadOnlyList<CaveRoom> rooms,
            IReadOnlyList<BiomeProfile> profiles,
            int zoneCount,
            int maxSeeds,
            System.Random rng)
        {
            var zones = new List<BiomeZone>();
            if (graph == null || graph.NodeCount == 0 || profiles == null || profiles.Count == 0) return zones;
            // A null rng is replaced with an unseeded one, so results then differ between runs.
            rng ??= new System.Random();
            maxSeeds = Mathf.Max(1, maxSeeds);

            int nodeCount = graph.NodeCount;
            var depths = ComputeDepths(graph);

            // Seeds for the rooms a profile claims are reserved from the budget (capped so they
            // can't crowd out the backbone) so maxSeeds stays a hard cap on the FINAL count.
            int reserved = 0;
            if (rooms != null)
                for (int r = 0; r < rooms.Count; r++)
                    if (FindClaimer(profiles, rooms[r].category) != null) reserved++;
            reserved = Mathf.Min(reserved, maxSeeds / 3);
            // maxSeeds 3 with zoneCount 10 and a claimed room gives reserved 1 and
            // k = min(nodeCount, 2); maxSeeds - reserved stays at least 1, as reserved is at most a third.
            int k = Mathf.Clamp(zoneCount, 1, Mathf.Min(nodeCount, maxSeeds - reserved));

            // --- backbone seeds: farthest-point sampling for even spread -------------
            var seedNodes = FarthestPointSeeds(graph, k, rng);
            for (int i = 0; i < seedNodes.Count; i++)
            {
                int node = seedNodes[i];
                BiomeProfile profile = PickWeighted(profiles, depths[node], rng);
                zones.Add(new BiomeZone { seed = graph.nodes[node].position, profile = profile });
            }

            // --- room-claimed seeds ---------------------------------------------------
            if (rooms != null)
            {
                // Room seeds fill only up to maxSeeds, so each claiming room adds at most one zone
                // and later rooms are dropped once the cap is reached.
                for (int r = 0; r < rooms.Count && zones.Count < maxSeeds; r++)
                {
                    BiomeProfile claimer = FindClaimer(profiles, rooms[r].category);
                    if (claimer == null) continue;
                    zones.Add(new BiomeZone { seed = rooms[r].center, profile = claimer });
                }
            }

            return zones;
        }

        /// <summary>Nearest-seed zone (index) for a world point; −1 if there are no zones.</summary>
        public static int SampleNearest(IReadOnlyList<BiomeZone> zones, Vector3 worldPoint)
        {
            if (zones == null || zones.Count == 0) return -1;
            int best = 0;
            float bestSq = float.PositiveInfinity;
            for (int i = 0; i < zones.Count; i++)
            {
                float ds = (zones[i].seed - worldPoint).sqrMagnitude;
                // Strict comparison means a point equidistant from two seeds goes to the lower
                // index, keeping backbone zones ahead of room zones.
                if (ds < bestSq) { bestSq = ds; best = i; }
            }
            return best;
        }

        /// <summary>Convenience: the owning zone's profile, or null when unassigned.</summary>
        public static BiomeProfile SampleProfile(IReadOnlyList<BiomeZone> zones, Vector3 worldPoint)
        {
            int i = SampleNearest(zones, worldPoint);
            return i < 0 ? null : zones[i].profile;
        }

        // ---------- internals ----------

        /// <summary>
        /// Per-node depth in [0,1] (0 = highest, 1 = lowest): graph level normalized by
        /// the max level when levels exist, world Y normalized by the vertical range
        /// otherwise.
        /// </summary>
        private static float[] ComputeDepths(CaveNetworkGraph graph)
        {
            int n = graph.NodeCount;
            var d = new float[n];

            int maxLevel = 0;
            float minY = float.PositiveInfinity, maxY = float.NegativeInfinity;
            for (int i = 0; i < n; i++)
            {
                maxLevel = Mathf.Max(maxLevel, graph.nodes[i].level);
                float y = graph.nodes[i].position.y;
                minY = Mathf.Min(minY, y);
                maxY = Mathf.Max(maxY, y);
            }
            // The 0.001 floor avoids dividing by zero when all nodes share one height; depths then
            // all become 0.
            float yRange = Mathf.Max(maxY - minY, 0.001f);

            // Levels win whenever any node has a level above 0; a graph where every level is 0
            // uses height instead, so level 3 of max 6 gives depth 0.5.
            for (int i = 0; i < n; i++)
                d[i] = maxLevel > 0
                    ? Mathf.Clamp01((float)graph.nodes[i].level / maxLevel)
                    : Mathf.Clamp01((maxY - graph.nodes[i].position.y) / yRange);
            return d;
        }

        private static List<int> FarthestPointSeeds(CaveNetworkGraph graph, int count, System.Random rng)
        {
            int n = graph.NodeCount;
            var seeds = new List<int>(count);
            // Clamping after the list is allocated only changes the loop bound; count never
            // exceeds the node count, so the loop ends.
            count = Mathf.Clamp(count, 1, n);

            int first = rng.Next(n);
            seeds.Add(first);
            float[] minSq = new float[n];
            for (int i = 0; i < n; i++)
                minSq[i] = (graph.nodes[i].position - graph.nodes[first].position).sqrMagnitude;

            while (seeds.Count < count)
            {
                int far = 0;
                float farSq = -1f;
                for (int i = 0; i < n; i++)
                    if (minSq[i] > farSq) { farSq = minSq[i]; far = i; }
                seeds.Add(far);
                // Marking a chosen node -1 keeps it from being picked again, since the farthest
                // search starts at farSq -1 and needs a strictly greater value.
                minSq[far] = -1f;
                for (int i = 0; i < n; i++)
                {
                    if (minSq[i] < 0f) continue;
                    float d = (graph.nodes[i].position - graph.nodes[far].position).sqrMagnitude;
                    if (d < minSq[i]) minSq[i] = d;
                }
            }
            return seeds;
        }

        /// <summary>
        /// Roulette-wheel pick of a profile weighted by weight × DepthFit(depth). Never
        /// fails: falls back to a random profile (or the default one) when every weight is zero.
        /// </summary>
        private static BiomeProfile PickWeighted(IReadOnlyList<BiomeProfile> profiles, float depth01, System.Random rng)
        {
            float total = 0f;
            for (int i = 0; i < profiles.Count; i++)
            {
                BiomeProfile p = profiles[i];
                if (p == null) continue;
                // The 0.0001 floor keeps a zero depth fit from erasing a weighted profile, while a
                // weight of 0 or below still removes it.
                total += Mathf.Max(0f, p.weight) * Mathf.Max(0.0001f, p.DepthFit(depth01));
            }
            if (total <= 0f)
                return profiles[rng.Next(profiles.Count)] ?? BiomeProfile.Fallback();

            float pick = (float)rng.NextDouble() * total;
            for (int i = 0; i < profiles.Count; i++)
            {
                BiomeProfile p = profiles[i];
                if (p == null) continue;
                pick -= Mathf.Max(0f, p.weight) * Mathf.Max(0.0001f, p.DepthFit(depth01));
                if (pick <= 0f) return p;
            }
            // Float rounding can leave pick slightly above zero after the last subtraction; the
            // last entry absorbs that remainder.
            return profiles[profiles.Count - 1] ?? BiomeProfile.Fallback();
        }

        private static BiomeProfile FindClaimer(IReadOnlyList<BiomeProfile> profiles, ChamberCategory category)
        {
            BiomeProfile best = null;
            for (int i = 0; i < profiles.Count; i++)
            {
                BiomeProfile p = profiles[i];
                if (p == null || !p.Claims(category)) continue;
                // Among profiles claiming a category the highest weight wins; on equal weights the
                // earlier one is kept.
                if (best == null || p.weight > best.weight) best = p;
            }
            return best;
        }
    }
}
