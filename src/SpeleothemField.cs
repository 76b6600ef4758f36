using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Probe-and-collect growth of stalactites, stalagmites and pillars as Fill operations. Probe
    /// columns along the network's edges and inside its rooms find a floor below and a ceiling above;
    /// the <b>zone biome</b> at each hit decides whether that kind grows there (its
    /// <see cref="SpeleothemSettings"/>), and each formation becomes a chain of Fill spheres that
    /// shrinks to a point, so the spikes are real Marching-Cubes rock. Where a stalactite and a
    /// stalagmite of one column would meet, a single pillar joins floor and ceiling instead.
    /// </summary>
    public static class SpeleothemField
    {
        // Surfaces whose normal is more vertical than this count as floor / ceiling.
        private const float VerticalDot = 0.5f;

        // Upper bound on the steps along one chain (a chain has one sphere more), so a long thin spike stays cheap to apply.
        private const int MaxSteps = 24;

        /// <summary>
        /// Zero or negative fields are replaced by defaults in Normalize before any use.
        /// </summary>
        public struct Settings
        {
            public float density;    // Multiplier (0..1) applied to every frequency roll.
            public int maxCount;     // Hard cap on formations (a pillar counts once).
            public float probeStep;  // World step (metres) between probe columns along an edge.
            public float probeReach; // Extra ray length (metres) beyond an edge's radius / a room's size.
            public float minSpacing; // Smallest gap (metres) between two formations' roots.
            public float roughness;  // 0 = smooth cones, higher = knobbly, irregular rock.
            public int mask;         // Layer mask the probe rays hit — the terrain colliders.
        }

        /// <summary>
        /// Grows the speleothems of a cave network: probe columns at regular steps along every edge,
        /// then random probe columns inside every room, until <see cref="Settings.maxCount"/> is reached.
        /// The same rng seed gives the same operations.
        /// </summary>
        public static List<LandscapeDeformOperation> Generate(CaveNetworkGraph graph, IReadOnlyList<CaveRoom> rooms, BiomeModule biomes, in Settings settings, System.Random rng, RaycastHit[] buffer)
        {
            var result = new List<LandscapeDeformOperation>();
            if (graph == null || graph.NodeCount == 0 || biomes == null || biomes.ZoneCount == 0)
                return result;

            rng ??= new System.Random();
            Settings s = Normalize(settings);
            // One grid for every kind, so stalactites and stalagmites keep the spacing from each other too.
            var grid = new SeparationGrid(s.minSpacing, 256);
            int grown = 0;

            for (int e = 0; e < graph.EdgeCount && grown < s.maxCount; e++)
            {
                CaveNetworkEdge edge = graph.edges[e];
                if (edge.a < 0 || edge.b < 0 || edge.a >= graph.NodeCount || edge.b >= graph.NodeCount)
                    continue;

                Vector3 a = graph.nodes[edge.a].position;
                Vector3 b = graph.nodes[edge.b].position;
                int samples = Mathf.Max(1, Mathf.RoundToInt(Vector3.Distance(a, b) / s.probeStep));
                float reach = Mathf.Max(0.5f, edge.radius) * 1.8f + s.probeReach;
                for (int i = 0; i < samples && grown < s.maxCount; i++)
                    ProbeColumn(Vector3.Lerp(a, b, (i + 0.5f) / samples), reach, biomes, in s, rng, buffer, grid, result, ref grown);
            }

            if (rooms != null)
            {
                for (int r = 0; r < rooms.Count && grown < s.maxCount; r++)
                {
                    CaveRoom room = rooms[r];
                    float reach = room.Radius * 1.5f + s.probeReach;
                    int probes = Mathf.Clamp(Mathf.RoundToInt(room.Radius * 2f), 6, 48);
                    for (int p = 0; p < probes && grown < s.maxCount; p++)
                    {
                        Vector3 center = room.center + SamplingUtility.InsideUnitCircleXZ(rng) * (room.Radius * 0.7f);
                        ProbeColumn(center, reach, biomes, in s, rng, buffer, grid, result, ref grown);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Casts one ray down (floor) and one up (ceiling) from <paramref name="center"/>, rolls a
        /// stalagmite / stalactite at each hit and grows them — or one pillar when the two would meet.
        /// </summary>
        private static void ProbeColumn(Vector3 center, float reach, BiomeModule biomes, in Settings s, System.Random rng,
            RaycastHit[] buffer, SeparationGrid grid, List<LandscapeDeformOperation> result, ref int grown)
        {
            bool floor = LandscapeScatter.TryRaycastChunk(center, Vector3.down, reach, s.mask, buffer, out RaycastHit floorHit)
                && floorHit.normal.y >= VerticalDot;
            bool ceiling = LandscapeScatter.TryRaycastChunk(center, Vector3.up, reach, s.mask, buffer, out RaycastHit ceilingHit)
                && ceilingHit.normal.y <= -VerticalDot;

            // Floor first, then ceiling.
            float miteLength = 0f, miteRadius = 0f, titeLength = 0f, titeRadius = 0f;
            bool mite = floor && Roll(biomes.GetBiomeAt(floorHit.point)?.stalagmites, floorHit.point, in s, rng, grid, out miteLength, out miteRadius);
            bool tite = ceiling && Roll(biomes.GetBiomeAt(ceilingHit.point)?.stalactites, ceilingHit.point, in s, rng, grid, out titeLength, out titeRadius);

            if (mite && tite && miteLength + titeLength >= ceilingHit.point.y - floorHit.point.y)
            {
                GrowPillar(floorHit.point, ceilingHit.point, miteRadius, titeRadius, s.roughness, rng, result);
                grid.Add(floorHit.point);
                grid.Add(ceilingHit.point);
                grown++;
                return;
            }

            if (mite)
            {
                GrowSpike(floorHit.point, Vector3.up, miteLength, miteRadius, s.roughness, rng, result);
                grid.Add(floorHit.point);
                grown++;
            }

            if (tite && grown < s.maxCount)
            {
                GrowSpike(ceilingHit.point, Vector3.down, titeLength, titeRadius, s.roughness, rng, result);
                grid.Add(ceilingHit.point);
                grown++;
            }
        }

        /// <summary>
        /// Chance roll (frequency × density) and spacing test for one kind at a hit; on success picks
        /// the length from heightRange and the base radius from radiusRange.
        /// </summary>
        private static bool Roll(SpeleothemSettings? kind, Vector3 point, in Settings s, System.Random rng, SeparationGrid grid,
            out float length, out float radius)
        {
            length = radius = 0f;
            if (kind == null || !kind.Value.enabled)
                return false;

            SpeleothemSettings k = kind.Value;
            float chance = k.frequency * s.density;
            if (chance <= 0f || rng.NextDouble() > chance || grid.TooClose(point, s.minSpacing))
                return false;

            // The ranges may be given in either order.
            length = Mathf.Max(0.05f, Mathf.Lerp(Mathf.Min(k.heightRange.x, k.heightRange.y), Mathf.Max(k.heightRange.x, k.heightRange.y), (float)rng.NextDouble()));
            radius = Mathf.Max(0.02f, Mathf.Lerp(Mathf.Min(k.radiusRange.x, k.radiusRange.y), Mathf.Max(k.radiusRange.x, k.radiusRange.y), (float)rng.NextDouble()));
            return true;
        }

        /// <summary>
        /// A cone of Fill spheres from <paramref name="root"/> (half sunk into the rock) along
        /// <paramref name="dir"/>, the radius shrinking linearly to a point at <paramref name="length"/>.
        /// </summary>
        private static void GrowSpike(Vector3 root, Vector3 dir, float length, float radius, float roughness, System.Random rng,
            List<LandscapeDeformOperation> result)
        {
            // Spheres about half a base radius apart, so the chain reads as one smooth cone.
            int n = Mathf.Clamp(Mathf.CeilToInt(length / (radius * 0.5f)), 3, MaxSteps);
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / n;
                AddSphere(root + dir * (length * t), radius * (1f - t), radius, roughness, rng, result);
            }
        }

        /// <summary>
        /// A column of Fill spheres from floor to ceiling, as thick as each end's formation there and
        /// pinched to a waist in the middle, where the two would have met.
        /// </summary>
        private static void GrowPillar(Vector3 floor, Vector3 ceiling, float floorRadius, float ceilingRadius, float roughness,
            System.Random rng, List<LandscapeDeformOperation> result)
        {
            float height = ceiling.y - floor.y;
            float thinnest = Mathf.Min(floorRadius, ceilingRadius);
            int n = Mathf.Clamp(Mathf.CeilToInt(height / (thinnest * 0.5f)), 3, MaxSteps);
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / n;
                float r = Mathf.Lerp(floorRadius, ceilingRadius, t) * (1f - 0.4f * Mathf.Sin(t * Mathf.PI));
                AddSphere(Vector3.Lerp(floor, ceiling, t), r, thinnest, roughness, rng, result);
            }
        }

        // One Fill sphere; roughness jitters its centre sideways and its size, and wobbles its edge.
        private static void AddSphere(Vector3 center, float r, float baseRadius, float roughness, System.Random rng,
            List<LandscapeDeformOperation> result)
        {
            // The jitter is always drawn, so roughness never shifts the random sequence.
            Vector3 jitter = SamplingUtility.InsideUnitCircleXZ(rng) * (r * 0.5f * roughness);
            r *= 1f + roughness * 0.6f * ((float)rng.NextDouble() - 0.5f);
            // The tip keeps a sliver of radius, so the last sphere still reaches the point.
            r = Mathf.Max(r, baseRadius * 0.08f);
            result.Add(LandscapeDeformOperation.Fill(center + jitter, r, 1f, r * 0.5f, r * 0.5f * roughness, Mathf.Max(0.2f, baseRadius * 2f)));
        }

        private static Settings Normalize(Settings s)
        {
            // Defaults as PropField's: density 0 becomes 1, maxCount 0 becomes 400, probeStep 0
            // becomes 2.5 with a floor of 0.5 m; a mask of 0 becomes all layers.
            s.density = Mathf.Clamp01(s.density <= 0f ? 1f : s.density);
            s.maxCount = Mathf.Max(1, s.maxCount <= 0 ? 400 : s.maxCount);
            s.probeStep = Mathf.Max(0.5f, s.probeStep <= 0f ? 2.5f : s.probeStep);
            s.probeReach = Mathf.Max(0f, s.probeReach);
            s.minSpacing = Mathf.Max(0.25f, s.minSpacing);
            s.roughness = Mathf.Clamp01(s.roughness);
            if (s.mask == 0)
                s.mask = ~0;
            return s;
        }
    }
}
