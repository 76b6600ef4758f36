using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Probe-and-collect placement of ore deposits on the cave surfaces. Probe points walk every
    /// edge of the network and scatter inside its rooms; each casts a few rays in random directions,
    /// and every chunk hit is offered to the <see cref="OreProfile"/>s that fit its surface (and, with
    /// biome mixing, its biome), weighted by rarity and depth band. Per-profile spacing and
    /// <see cref="Settings.maxDeposits"/> bound the result. Nothing is instantiated here.
    /// </summary>
    public static class OreField
    {
        // Random range of a deposit's uniform scale.
        private const float MinScale = 0.75f;
        private const float MaxScale = 1.25f;
        // Variants stay small so the per-deposit spin (variant × golden ratio) keeps float precision.
        private const int VariantRange = 1024;

        /// <summary>
        /// Out-of-range fields are clamped in Normalize before any use.
        /// </summary>
        public struct Settings
        {
            public float density;    // Base chance (0..1) that a valid hit becomes ore.
            public int maxDeposits;  // Hard cap on the number of deposits emitted.
            public float probeStep;  // World step (metres) between probe points along an edge.
            public int raysPerProbe; // Random-direction rays cast at every probe point.
            public float probeReach; // Extra ray length (metres) beyond the local tunnel / room radius.
            public int mask;         // Layer mask the probe rays hit — the terrain colliders.
        }

        /// <summary>
        /// Generates the deposits: probes at regular steps along every edge, then random probes inside
        /// every room, until <see cref="Settings.maxDeposits"/> is reached.
        /// </summary>
        public static List<OreDeposit> Generate(CaveNetworkGraph graph, IReadOnlyList<CaveRoom> rooms, BiomeModule biomes, bool mix, OreProfile[] profiles, in Settings settings, System.Random rng, RaycastHit[] buffer)
        {
            var result = new List<OreDeposit>();
            if (graph == null || graph.NodeCount == 0 || profiles == null || profiles.Length == 0)
                return result;

            rng ??= new System.Random();
            Settings s = Normalize(settings);

            // Depth 0..1 spans the network's own height: the highest node is 0, the lowest is 1.
            float top = float.NegativeInfinity, bottom = float.PositiveInfinity;
            for (int i = 0; i < graph.NodeCount; i++)
            {
                top = Mathf.Max(top, graph.nodes[i].position.y);
                bottom = Mathf.Min(bottom, graph.nodes[i].position.y);
            }

            // One spacing grid per profile: minSpacing holds between deposits of the same kind only.
            var grids = new SeparationGrid[profiles.Length];
            var weights = new float[profiles.Length];
            var ctx = new Context { biomes = biomes, mix = mix, profiles = profiles, top = top, bottom = bottom, grids = grids, weights = weights, result = result };

            for (int edgeIndex = 0; edgeIndex < graph.EdgeCount && result.Count < s.maxDeposits; edgeIndex++)
            {
                CaveNetworkEdge edge = graph.edges[edgeIndex];
                if (edge.a < 0 || edge.b < 0 || edge.a >= graph.NodeCount || edge.b >= graph.NodeCount)
                    continue;

                Vector3 a = graph.nodes[edge.a].position;
                Vector3 b = graph.nodes[edge.b].position;
                int sampleCount = Mathf.Max(1, Mathf.RoundToInt(Vector3.Distance(a, b) / s.probeStep));
                float reach = Mathf.Max(0.5f, edge.radius) + s.probeReach;

                // Midpoints of equal slices, so shared end nodes are never probed twice.
                for (int sample = 0; sample < sampleCount && result.Count < s.maxDeposits; sample++)
                    Probe(Vector3.Lerp(a, b, (sample + 0.5f) / sampleCount), reach, in s, rng, buffer, ctx);
            }

            if (rooms != null)
            {
                for (int roomIndex = 0; roomIndex < rooms.Count && result.Count < s.maxDeposits; roomIndex++)
                {
                    CaveRoom room = rooms[roomIndex];
                    float reach = room.Radius + s.probeReach;
                    // Probe count scales with room size, clamped to 6..48.
                    int probeCount = Mathf.Clamp(Mathf.RoundToInt(room.Radius * 2f), 6, 48);
                    for (int probe = 0; probe < probeCount && result.Count < s.maxDeposits; probe++)
                        Probe(room.center + SamplingUtility.InsideUnitSphere(rng) * (room.Radius * 0.5f), reach, in s, rng, buffer, ctx);
                }
            }

            return result;
        }

        // The per-run state the probes share.
        private sealed class Context
        {
            public BiomeModule biomes;
            public bool mix;
            public OreProfile[] profiles;
            public float top, bottom;
            public SeparationGrid[] grids;
            public float[] weights;
            public List<OreDeposit> result;
        }

        /// <summary>Casts raysPerProbe rays in random directions and tries to place ore at each chunk hit.</summary>
        private static void Probe(Vector3 center, float reach, in Settings s, System.Random rng, RaycastHit[] buffer, Context ctx)
        {
            for (int r = 0; r < s.raysPerProbe && ctx.result.Count < s.maxDeposits; r++)
            {
                Vector3 dir = SamplingUtility.OnUnitSphere(rng);
                if (LandscapeScatter.TryRaycastChunk(center, dir, reach, s.mask, buffer, out RaycastHit hit))
                    TryPlace(hit, in s, rng, ctx);
            }
        }

        /// <summary>
        /// Picks a profile for a surface hit (surface rule, biome, rarity × depth fit), rolls its
        /// chance and spacing, and emits one deposit.
        /// </summary>
        private static void TryPlace(RaycastHit hit, in Settings s, System.Random rng, Context ctx)
        {
            Vector3 normal = hit.normal.sqrMagnitude > 0.0001f ? hit.normal.normalized : Vector3.up;
            float depth01 = ctx.top > ctx.bottom ? Mathf.InverseLerp(ctx.top, ctx.bottom, hit.point.y) : 0f;
            BiomeProfile biome = ctx.mix ? ctx.biomes.GetBiomeAt(hit.point) : null;

            float total = 0f;
            for (int i = 0; i < ctx.profiles.Length; i++)
            {
                OreProfile p = ctx.profiles[i];
                bool fits = p.FitsSurface(normal) && (!ctx.mix || (biome != null && biome.AllowsOre(p.oreType)));
                ctx.weights[i] = fits ? Mathf.Max(0f, p.rarity) * p.DepthFit(depth01) : 0f;
                total += ctx.weights[i];
            }
            if (total <= 0f) return;

            // Weighted pick; the last profile with weight absorbs rounding at the top end.
            float roll = (float)rng.NextDouble() * total;
            int pick = -1;
            for (int i = 0; i < ctx.weights.Length; i++)
            {
                if (ctx.weights[i] <= 0f) continue;
                pick = i;
                roll -= ctx.weights[i];
                if (roll < 0f) break;
            }

            OreProfile chosen = ctx.profiles[pick];
            // The chance is rolled before the spacing test, so rejected spots still consume random
            // numbers; reordering these steps changes every seeded result.
            if (rng.NextDouble() >= s.density * chosen.abundance) return;

            Vector3 position = hit.point - normal * chosen.embed;
            SeparationGrid grid = ctx.grids[pick] ??= new SeparationGrid(chosen.minSpacing);
            if (grid.TooClose(position, chosen.minSpacing)) return;
            grid.Add(position);

            ctx.result.Add(new OreDeposit
            {
                position = position,
                normal = normal,
                profileIndex = pick,
                tag = chosen.tag,
                scale = Mathf.Lerp(MinScale, MaxScale, (float)rng.NextDouble()),
                variant = rng.Next(VariantRange),
            });
        }

        private static Settings Normalize(Settings s)
        {
            s.density = Mathf.Clamp01(s.density);
            s.maxDeposits = Mathf.Max(0, s.maxDeposits);
            s.probeStep = Mathf.Max(0.5f, s.probeStep);
            s.raysPerProbe = Mathf.Max(1, s.raysPerProbe);
            s.probeReach = Mathf.Max(0f, s.probeReach);
            if (s.mask == 0)
                s.mask = ~0;
            return s;
        }
    }
}
