using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Probe-and-collect scatter system for cave surface props, partitioned by biome →
    /// prop group so every group in every biome scatters independently. Probe columns sample cave
    /// surfaces along the network's edges and inside its rooms, the sample's <b>zone biome</b> picks
    /// which <see cref="BiomeProfile"/>'s <see cref="PropGroup"/>s are eligible there (surface type +
    /// per-group chance, count and spacing), and <see cref="Settings.maxCount"/> bounds the total placed.
    /// Nothing is instantiated here: the results are plain data the host turns into <c>GameObject</c>s.
    /// </summary>
    public static class PropField
    {
        /// <summary>
        /// Wall probes use only the four horizontal world axes. Walls facing diagonally are hit at
        /// an oblique angle or missed.
        /// </summary>
        private static readonly Vector3[] WallDirs =
        {
            new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 0f),
            new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, -1f),
        };

        // Surfaces whose normal is more vertical than this are floors / ceilings; the rest are
        // walls during biome scatter.
        private const float VerticalDot = 0.5f;          // Normal.y threshold for floor / ceiling vs wall.

        // Range of the random embed (metres) that sinks each prop slightly into the rock.
        private const float MinSink = 0.02f;
        /// <summary>
        /// Each placement gets a fresh random sink between MinSink and MaxSink, so props never sit
        /// perfectly flush and hover.
        /// </summary>
        private const float MaxSink = 0.12f;

        /// <summary>
        /// Zero or negative fields are replaced by defaults in Normalize before any use.
        /// </summary>
        public struct Settings
        {
            public float density;   // Multiplier (0..1) applied to every chance roll.
            public int maxCount;    // Hard cap on the number of placements emitted.
            public float probeStep; // World step (metres) between candidate probe sites along an edge.
            public float probeReach; // Extra ray length (metres) beyond an edge's radius / a room's size.
            public int mask;        // Layer mask the probe rays hit — the terrain colliders.
        }

        /// <summary>
        /// Generates the prop placements for a cave network: probe columns at regular steps along every
        /// edge, then random probe columns inside every room, until <see cref="Settings.maxCount"/> is reached.
        /// </summary>
        public static List<BiomePropPlacement> Generate(CaveNetworkGraph graph, IReadOnlyList<CaveRoom> rooms, BiomeModule biomes, in Settings settings, System.Random rng, RaycastHit[] buffer)
        {
            List<BiomePropPlacement> result = new List<BiomePropPlacement>();

            if (graph == null || graph.NodeCount == 0 || biomes == null || biomes.ZoneCount == 0)
                return result;

            // A null rng falls back to an unseeded generator, so that run is not reproducible.
            rng ??= new System.Random();

            // Every later read goes through the normalized copy s; settings is never read again.
            Settings s = Normalize(settings);

            // One separation grid per (biome, prop group) pair, so each group keeps its own spacing.
            Dictionary<int, SeparationGrid> grids = new Dictionary<int, SeparationGrid>(32);

            // Per biome, how many props each of its groups has placed against the group's maxCount.
            Dictionary<BiomeProfile, int[]> counts = new Dictionary<BiomeProfile, int[]>();
            // This counts placements across edges and rooms, so maxCount bounds the whole network.
            int placed = 0;

            for (int edgeIndex = 0; edgeIndex < graph.EdgeCount && placed < s.maxCount; edgeIndex++)
            {
                CaveNetworkEdge edge = graph.edges[edgeIndex];
                // Edges whose node indices are out of range are skipped rather than throwing.
                if (edge.a < 0 || edge.b < 0 || edge.a >= graph.NodeCount || edge.b >= graph.NodeCount)
                    continue;

                Vector3 a = graph.nodes[edge.a].position;
                Vector3 b = graph.nodes[edge.b].position;
                float segmentLength = Vector3.Distance(a, b);
                // At least one probe is taken per edge. A 10 m edge with a 2.5 m step gets 4
                // probes.
                int sampleCount = Mathf.Max(1, Mathf.RoundToInt(segmentLength / s.probeStep));
                // Rays reach past the tunnel radius. A radius of 2 and a reach of 1 give 2 × 1.8 +
                // 1 = 4.6 m.
                float rayReach = Mathf.Max(0.5f, edge.radius) * 1.8f + s.probeReach;

                for (int sample = 0; sample < sampleCount && placed < s.maxCount; sample++)
                {
                    // Probes sit at the midpoints of equal slices (t = 0.125, 0.375, … for 4), so
                    // shared end nodes are never probed twice.
                    float t = (sample + 0.5f) / sampleCount;
                    ProbeColumn(Vector3.Lerp(a, b, t), rayReach, biomes, in s, rng, buffer, grids, counts, result, ref placed);
                }
            }

            if (rooms != null)
            {
                for (int roomIndex = 0; roomIndex < rooms.Count && placed < s.maxCount; roomIndex++)
                {
                    CaveRoom room = rooms[roomIndex];
                    // Rooms probe further than tunnels: 1.5 × radius plus the extra reach.
                    float roomReach = room.Radius * 1.5f + s.probeReach;
                    // Probe count scales with room radius. Radius 10 gives 20 probes, always
                    // clamped to 6..48.
                    int probeCount = Mathf.Clamp(Mathf.RoundToInt(room.Radius * 2f), 6, 48);

                    for (int probe = 0; probe < probeCount && placed < s.maxCount; probe++)
                    {
                        // Columns are scattered horizontally within 70% of the radius, at the room
                        // centre's height.
                        Vector3 center = room.center + SamplingUtility.InsideUnitCircleXZ(rng) * (room.Radius * 0.7f);
                        ProbeColumn(center, roomReach, biomes, in s, rng, buffer, grids, counts, result, ref placed);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Casts one ray down (floor), one up (ceiling) and four horizontal rays (walls) from
        /// <paramref name="center"/> and tries to place a prop at each matching hit.
        /// </summary>
        private static void ProbeColumn(
            Vector3 center,
            float reach,
            BiomeModule biomes,
            in Settings s,
            System.Random rng,
            RaycastHit[] buffer,
            Dictionary<int, SeparationGrid> grids,
            Dictionary<BiomeProfile, int[]> counts,
            List<BiomePropPlacement> result,
            ref int placed)
        {
            // Order is floor, then ceiling, then walls. The cap is rechecked before each ray, so
            // placed never exceeds maxCount.
            if (placed < s.maxCount
                && LandscapeScatter.TryRaycastChunk(center, Vector3.down, reach, s.mask, buffer, out RaycastHit floorHit)
                && floorHit.normal.y >= VerticalDot
                && TryPlace(PropSurface.Floor, floorHit, biomes, in s, rng, grids, counts, result))
            {
                placed++;
            }

            if (placed < s.maxCount
                && LandscapeScatter.TryRaycastChunk(center, Vector3.up, reach, s.mask, buffer, out RaycastHit ceilingHit)
                && ceilingHit.normal.y <= -VerticalDot
                && TryPlace(PropSurface.Ceiling, ceilingHit, biomes, in s, rng, grids, counts, result))
            {
                placed++;
            }

            for (int i = 0; i < WallDirs.Length && placed < s.maxCount; i++)
            {
                if (LandscapeScatter.TryRaycastChunk(center, WallDirs[i], reach, s.mask, buffer, out RaycastHit wallHit)
                    && Mathf.Abs(wallHit.normal.y) < VerticalDot
                    && TryPlace(PropSurface.Wall, wallHit, biomes, in s, rng, grids, counts, result))
                {
                    placed++;
                }
            }
        }

        /// <summary>
        /// Offers a surface hit to the prop groups of the zone biome at that point, in group order.
        /// The first group that matches the surface, is under its cap, wins its chance roll and keeps
        /// its spacing emits one placement.
        /// </summary>
        private static bool TryPlace(
            PropSurface surface,
            RaycastHit hit,
            BiomeModule biomes,
            in Settings s,
            System.Random rng,
            Dictionary<int, SeparationGrid> grids,
            Dictionary<BiomeProfile, int[]> counts,
            List<BiomePropPlacement> result)
        {
            // The biome is taken at the hit point, not the probe centre, so one column can feed
            // different biomes.
            BiomeProfile profile = biomes.GetBiomeAt(hit.point);
            if (profile == null || profile.propGroups == null || profile.propGroups.Length == 0)
                return false;

            PropGroup[] groups = profile.propGroups;
            // If a profile's group array length differs from its stored counts, the counts restart
            // at zero for that profile.
            if (!counts.TryGetValue(profile, out int[] groupCounts) || groupCounts.Length != groups.Length)
            {
                groupCounts = new int[groups.Length];
                counts[profile] = groupCounts;
            }

            // A propDensity of 0 or below is treated as 1.
            float biomeDensity = Mathf.Clamp01(profile.propDensity <= 0f ? 1f : profile.propDensity);

            for (int groupIndex = 0; groupIndex < groups.Length; groupIndex++)
            {
                PropGroup group = groups[groupIndex];
                // PropSurface is tested as bit flags, so a group may target several surface types.
                if (!group.IsUsable || (group.surfaces & surface) == 0)
                    continue;

                // A maxCount of 0 means the group is uncapped.
                if (group.maxCount > 0 && groupCounts[groupIndex] >= group.maxCount)
                    continue;

                // Example: frequency 0.5, biome density 0.5 and module density 1 give a 25%
                // chance.
                float chance = group.frequency * biomeDensity * s.density;
                // The chance is rolled before the spacing test, so rejected spots still consume
                // random numbers. Reordering these steps changes every seeded result.
                if (chance <= 0f || rng.NextDouble() > chance)
                    continue;

                // The key pairs the profile instance with the group index, giving each group of
                // each biome its own spacing grid.
                int gridKey = HashCode.Combine(profile.GetEntityId(), groupIndex * 486187739);
                if (!grids.TryGetValue(gridKey, out SeparationGrid grid))
                {
                    grid = new SeparationGrid(1f, 128);
                    grids[gridKey] = grid;
                }

                // Spacing is floored at 0.05 m, matching the inspector minimum.
                float spacing = Mathf.Max(0.05f, group.spacing);
                if (grid.TooClose(hit.point, spacing))
                    continue;

                if (!group.TryPickPrefab(rng, out BiomePropPrefab picked) || picked.prefab == null)
                    continue;

                // With alignment off, or with a degenerate normal, props stay world-upright.
                Vector3 up = group.alignToSurface && hit.normal.sqrMagnitude > 0.0001f
                    ? hit.normal.normalized
                    : Vector3.up;
                // FromToRotation first tilts up onto the normal, then the random spin turns the
                // prop about that normal.
                Quaternion rotation = Quaternion.AngleAxis((float)rng.NextDouble() * 360f, up) * Quaternion.FromToRotation(Vector3.up, up);

                float minScale = Mathf.Min(picked.scaleRange.x, picked.scaleRange.y);
                float maxScale = Mathf.Max(picked.scaleRange.x, picked.scaleRange.y);
                // Reversed ranges are swapped above. A non-positive range falls back to a scale of
                // 1..2.5.
                if (maxScale <= 0f)
                {
                    minScale = 1f;
                    maxScale = 2.5f;
                }

                float scale = Mathf.Max(0.001f, Mathf.Lerp(minScale, maxScale, (float)rng.NextDouble()));

                // Seating always uses the true surface normal, even when the prop itself stays
                // upright.
                Vector3 normal = hit.normal.sqrMagnitude > 0.0001f ? hit.normal.normalized : Vector3.up;
                float supportOffset = ComputeSupportOffset(picked.prefab, rotation, scale, normal);
                float sink = Mathf.Lerp(MinSink, MaxSink, (float)rng.NextDouble());
                // Example: support 0.4, surfaceOffset -0.1 and sink 0.05 move the prop 0.25 m
                // along the normal from the hit.
                Vector3 position = hit.point + normal * (supportOffset + group.surfaceOffset - sink);

                result.Add(new BiomePropPlacement
                {
                    prefab = picked.prefab,
                    position = position,
                    rotation = rotation,
                    scale = scale
                });

                // Spacing is measured between hit points, not final positions.
                grid.Add(hit.point);
                groupCounts[groupIndex]++;
                // At most one prop is placed per hit; later groups are not offered this spot.
                return true;
            }

            return false;
        }

        private static Settings Normalize(Settings s)
        {
            // Defaults: density 0 becomes 1, maxCount 0 becomes 400, and probeStep 0 becomes 2.5
            // with a floor of 0.5 m. A mask of 0 becomes all layers.
            s.density = Mathf.Clamp01(s.density <= 0f ? 1f : s.density);
            s.maxCount = Mathf.Max(1, s.maxCount <= 0 ? 400 : s.maxCount);
            s.probeStep = Mathf.Max(0.5f, s.probeStep <= 0f ? 2.5f : s.probeStep);
            s.probeReach = Mathf.Max(0f, s.probeReach);
            if (s.mask == 0)
                s.mask = ~0;
            return s;
        }

        /// <summary>
        /// How far the prefab must be pushed along <paramref name="surfaceNormal"/> so that its lowest
        /// bound corner (after rotation and scale) sits on the surface; 0 when nothing reaches below the pivot.
        /// </summary>
        private static float ComputeSupportOffset(GameObject prefab, Quaternion rotation, float scale, Vector3 surfaceNormal)
        {
            if (prefab == null || !TryGetBoundsCornersInRootSpace(prefab, out Vector3[] corners))
                return 0f;

            Vector3 normal = surfaceNormal.normalized;
            float lowest = float.PositiveInfinity;
            for (int i = 0; i < corners.Length; i++)
            {
                // Each corner is scaled and rotated exactly as the spawned instance will be, then
                // measured along the normal.
                float along = Vector3.Dot(rotation * (Vector3.Scale(corners[i], prefab.transform.localScale) * scale), normal);
                if (along < lowest)
                    lowest = along;
            }

            // Example: a corner 0.3 below the pivot at scale 2 returns 0.6. A prefab with nothing
            // below its pivot returns 0.
            return lowest <= -0.00001f ? -lowest : 0f;
        }

        /// <summary>
        /// Collects the bound corners of the prefab's solid colliders in its root space, falling back
        /// to its renderers' bounds when no collider contributes.
        /// </summary>
        private static bool TryGetBoundsCornersInRootSpace(GameObject prefab, out Vector3[] corners)
        {
            Transform root = prefab.transform;
            List<Vector3> collected = new List<Vector3>(16);
            bool found = false;

            // Inactive children are included. Trigger colliders are ignored because they are not
            // solid.
            foreach (Collider col in prefab.GetComponentsInChildren<Collider>(true))
            {
                if (col != null && !col.isTrigger && TryAppendColliderCorners(col, root, collected))
                    found = true;
            }

            // Renderer bounds are used only when no solid collider contributed corners.
            if (!found)
            {
                foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    if (renderer == null)
                        continue;

                    AppendLocalBoundsCorners(renderer.localBounds, renderer.transform, root, collected);
                    found = true;
                }
            }

            corners = collected.ToArray();
            return found && corners.Length != 0;
        }

        private static bool TryAppendColliderCorners(Collider col, Transform root, List<Vector3> corners)
        {
            switch (col)
            {
                case MeshCollider meshCollider:
                    // A mesh collider without a mesh, and any collider type not listed below,
                    // contributes no corners.
                    if (meshCollider.sharedMesh == null)
                        return false;
                    AppendLocalBoundsCorners(meshCollider.sharedMesh.bounds, col.transform, root, corners);
                    return true;

                case BoxCollider box:
                    AppendLocalBoundsCorners(new Bounds(box.center, box.size), col.transform, root, corners);
                    return true;

                case SphereCollider sphere:
                    float diameter = sphere.radius * 2f;
                    // A sphere is boxed by its bounding cube.
                    AppendLocalBoundsCorners(new Bounds(sphere.center, new Vector3(diameter, diameter, diameter)), col.transform, root, corners);
                    return true;

                case CapsuleCollider capsule:
                    GetCapsuleLocalBounds(capsule, out Vector3 center, out Vector3 size);
                    AppendLocalBoundsCorners(new Bounds(center, size), col.transform, root, corners);
                    return true;

                default:
                    return false;
            }
        }

        private static void GetCapsuleLocalBounds(CapsuleCollider capsule, out Vector3 center, out Vector3 size)
        {
            float diameter = capsule.radius * 2f;
            // A capsule shorter than its diameter is a sphere, so its length never drops below the
            // diameter.
            float length = Mathf.Max(capsule.height, diameter);
            center = capsule.center;

            // direction 0, 1 and 2 are the X, Y and Z axes.
            switch (capsule.direction)
            {
                case 0: // X axis
                    size = new Vector3(length, diameter, diameter);
                    break;
                case 2: // Z axis
                    size = new Vector3(diameter, diameter, length);
                    break;
                default: // Y axis
                    size = new Vector3(diameter, length, diameter);
                    break;
            }
        }

        private static void AppendLocalBoundsCorners(Bounds localBounds, Transform owner, Transform root, List<Vector3> corners)
        {
            Vector3 center = localBounds.center;
            Vector3 extents = localBounds.extents;
            // All eight box corners are kept so rotation and child transforms are measured
            // exactly, not just the axis-aligned extremes.
            AppendSignedExtents(center, extents, owner, root, corners, -1, -1, -1);
            AppendSignedExtents(center, extents, owner, root, corners, -1, -1, 1);
            AppendSignedExtents(center, extents, owner, root, corners, -1, 1, -1);
            AppendSignedExtents(center, extents, owner, root, corners, -1, 1, 1);
            AppendSignedExtents(center, extents, owner, root, corners, 1, -1, -1);
            AppendSignedExtents(center, extents, owner, root, corners, 1, -1, 1);
            AppendSignedExtents(center, extents, owner, root, corners, 1, 1, -1);
            AppendSignedExtents(center, extents, owner, root, corners, 1, 1, 1);
        }

        private static void AppendSignedExtents(Vector3 center, Vector3 extents, Transform owner, Transform root, List<Vector3> corners, int sx, int sy, int sz)
        {
            Vector3 local = center + Vector3.Scale(extents, new Vector3(sx, sy, sz));
            // Corners pass through world space back into root space. Child transforms apply, but
            // the prefab root's own transform cancels out.
            corners.Add(root.InverseTransformPoint(owner.TransformPoint(local)));
        }
    }
}
