/*
 * Exercises the Biome Module in a small built world: zone assignment and lookup, the per-zone
 * arrays written to the terrain material, the ambience blend in Play, speleothem carving, and prop
 * placement and instancing. Each test starts from World(), which generates the landscape with
 * speleothems and props off. The test then sets profiles and switches on only the part it needs
 * before calling GenerateBiomes. Formations regroups the flat list of baked speleothem operations
 * into chains, so the speleothem test can tell stalagmites, stalactites and pillars apart by their
 * first and last operation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class BiomeTests
    {
        /// <summary>A built world with a cave network, chambers and a Biome Module; each test gives it its profiles.</summary>
        static BiomeModule World()
        {
            var world = TestWorld.Create();
            world.gameObject.AddComponent<ChambersModule>();
            world.GetComponent<CaveNetworkModule>().chamberRadius = new Vector2(2f, 2.5f);   // rooms that fit the small world
            var biomes = world.gameObject.AddComponent<BiomeModule>();
            // Both are off here so that GenerateBiomes only assigns zones; the speleothem and prop
            // tests switch their part back on before generating.
            biomes.generateSpeleothems = biomes.generateProps = false;
            // The landscape is built before any profiles are set, and each test calls
            // GenerateBiomes itself afterwards.
            world.GenerateLandscape();
            return biomes;
        }

        /// <summary>
        /// One color serves as rock, ambient and fog color, so the Play check can recognise the
        /// biome from RenderSettings alone (red ambient means the rock profile).
        /// </summary>
        static BiomeProfile Profile(string name, Color rock)
        {
            var p = ScriptableObject.CreateInstance<BiomeProfile>();
            p.name = p.biomeName = name;
            p.rockColor = p.ambientColor = p.fogColor = rock;
            return p;
        }

        /// <summary>
        /// Frequency 1 with narrow ranges: Kind(true, 1.5f, 1f) gives formations 1.5 to 2 m tall
        /// and 1 to 1.3 m thick at the root.
        /// </summary>
        static SpeleothemSettings Kind(bool on, float height, float radius) => new SpeleothemSettings
        { enabled = on, frequency = 1f, heightRange = new Vector2(height, height + 0.5f), radiusRange = new Vector2(radius, radius + 0.3f) };

        /// <summary>The formations in the baked ops: with roughness 0 a chain keeps one (x, z), and a
        /// new one starts at its thick root.</summary>
        static List<List<LandscapeDeformOperation>> Formations(BiomeModule biomes)
        {
            var all = new List<List<LandscapeDeformOperation>>();
            foreach (var op in biomes.BakedSpeleothems)
            {
                // On an empty list this is default, but the condition below checks the count first
                // and never reads it.
                var last = all.Count > 0 ? all[^1][^1] : default;
                // An op joins the current chain when it shares the previous op's (x, z) and is
                // less than twice its radius. For example, a 0.2 m tip followed by a 1 m op at the
                // same column starts a new chain, because 1 is not under 0.4.
                if (all.Count > 0 && last.Center.x == op.Center.x && last.Center.z == op.Center.z && op.Radius < last.Radius * 2f)
                    all[^1].Add(op);
                else all.Add(new List<LandscapeDeformOperation> { op });
            }
            return all;
        }

        [Fact]
        public void Biomes_AssignZones_PushTheLook_AndBlendTheAmbience()
        {
            var biomes = World();
            // A 4×4 all-blue albedo lets the packed texture-array slice be identified by its color
            // further down.
            var albedo = new Texture2D(4, 4);
            albedo.SetPixels(Enumerable.Repeat(Color.blue, 16).ToArray());
            albedo.Apply();
            var layerMat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            layerMat.SetTexture("_BaseMap", albedo);
            // This base color (1, 0.5, 1) is expected back as the crystal zones' tint.
            layerMat.SetColor("_BaseColor", new Color(1f, 0.5f, 1f));
            var rock = Profile("Rock", Color.red);
            var crystal = Profile("Crystal", Color.green);
            crystal.renderMode = BiomeRenderMode.Material;
            crystal.materialLayers = new[] { new BiomeMaterialLayer { material = layerMat, tint = Color.white, heightShare = 1f } };
            biomes.biomeProfiles = new List<BiomeProfile> { rock, crystal };

            biomes.GenerateBiomes();

            var zones = biomes.Zones;
            // More than two zones for two profiles, so at least one profile must own several
            // zones.
            Assert.True(zones.Count > 2);
            Assert.Contains(zones, z => z.profile == rock);
            Assert.Contains(zones, z => z.profile == crystal);
            for (int i = 0; i < zones.Count; i++)
            {
                // The point is about 0.37 m off the seed. It must resolve to the profile of
                // whichever seed is nearest, which shows that lookup is nearest-seed.
                Vector3 p = zones[i].seed + new Vector3(0.3f, -0.2f, 0.1f);
                int nearest = Enumerable.Range(0, zones.Count).OrderBy(j => (zones[j].seed - p).sqrMagnitude).First();
                Assert.Same(zones[nearest].profile, biomes.GetBiomeAt(p));
            }

            var mat = biomes.Landscape.MeshGenerator.Material;
            // The zone count is stored on the material as a float.
            Assert.Equal(zones.Count, mat.GetFloat("_BiomeCount"));
            var seeds = mat.GetVectorArray("_BiomeSeeds");
            var colors = mat.GetVectorArray("_BiomeColors");
            var tints = mat.GetVectorArray("_BiomeTint0");
            var slices = mat.GetVectorArray("_BiomeLayerSlices");
            var layers = (Texture2DArray)mat.GetTexture("_BiomeLayers");
            Assert.Equal(2, layers.depth); // the reserved white slice and the crystal albedo
            for (int i = 0; i < zones.Count; i++)
            {
                bool textured = zones[i].profile == crystal;
                Assert.Equal(zones[i].seed, (Vector3)seeds[i]);
                // The seed's w flags whether a zone is drawn from material layers (1) or from its
                // rock color (0).
                Assert.Equal(textured ? 1f : 0f, seeds[i].w);
                // rgb is the profile's rock color and w its tintStrength.
                Assert.Equal((Vector4)zones[i].profile.rockColor with { w = zones[i].profile.tintStrength }, colors[i]);
                // Untextured zones get a plain white tint.
                Assert.Equal(textured ? new Vector4(1f, 0.5f, 1f, 1f) : Vector4.one, tints[i]);
                // Textured zones point at slice 1, the crystal albedo; the others point at slice
                // 0, the reserved white slice.
                Assert.Equal(textured ? 1f : 0f, slices[i].x);
            }
            Color packed = layers.GetPixels(1)[0];
            // The thresholds only require that slice 1 is dominated by the blue albedo.
            Assert.True(packed.b > 0.95f && packed.r < 0.05f && packed.g < 0.05f);

            // In Play the fog and ambient light blend toward the biome the main camera is in.
            var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // With the camera standing on a rock seed, its nearest zone is rock, so the blend
            // heads toward red.
            var zone = zones.First(z => z.profile == rock);
            camera.transform.position = zone.seed;
            // Fog is off and both colors are black first, so the asserts after Play can only pass
            // if the module changed them.
            RenderSettings.fog = false;
            RenderSettings.ambientLight = RenderSettings.fogColor = Color.black;
            TestWorld.Play(240);
            Assert.True(RenderSettings.fog);
            Assert.True(RenderSettings.ambientLight.r > 0.9f && RenderSettings.ambientLight.g < 0.05f);
            Assert.True(RenderSettings.fogColor.r > 0.9f);
            TestWorld.Stop();

            // Switched off, the terrain shows no zones; switched on again, it shows them.
            biomes.enabled = false;
            // Disabling only zeroes the material count and keeps the zones, so re-enabling
            // restores the same count without regenerating.
            Assert.Equal(0f, mat.GetFloat("_BiomeCount"));
            biomes.enabled = true;
            Assert.Equal(zones.Count, mat.GetFloat("_BiomeCount"));

            // Rooms no profile claims hold back no zones: 24 asked, 24 given beside 12 rooms.
            var graph = new CaveNetworkGraph();
            // Thirty nodes 3 m apart along x, with rooms on the first twelve.
            for (int i = 0; i < 30; i++) graph.nodes.Add(new CaveNetworkNode { position = new Vector3(i * 3f, 0f, 0f) });
            var rooms = Enumerable.Range(0, 12).Select(i => new CaveRoom { center = graph.nodes[i].position }).ToList();
            // The arguments are graph, rooms, profiles, requested zone count, cap and a seeded
            // Random. In the cave network tests each claimed room adds a zone on top of the
            // requested count; here the result stays exactly 24.
            Assert.Equal(24, BiomeMap.Assign(graph, rooms, new[] { rock }, 24, BiomeModule.MaxZones, new System.Random(1)).Count);

            // Clearing empties the zones and also resets the material count to 0.
            biomes.ClearBiomes();
            Assert.Equal(0, biomes.ZoneCount);
            Assert.Equal(0f, mat.GetFloat("_BiomeCount"));
        }

        [Fact]
        public void Speleothems_GrowAsRockWhereEnabled_PillarsWhereTheyMeet_CappedAndRepeatable()
        {
            var mites = Profile("Mites", Color.gray);
            mites.stalagmites = Kind(true, 1.5f, 1f);
            var tites = Profile("Tites", Color.white);
            tites.stalactites = Kind(true, 1.5f, 1f);
            var biomes = World();
            biomes.biomeProfiles = new List<BiomeProfile> { mites, tites };
            biomes.generateSpeleothems = true;
            // Roughness 0 keeps every chain on a single (x, z), which the grouping in Formations
            // depends on.
            biomes.speleothemRoughness = 0f;
            biomes.speleothemSpacing = 3f;

            biomes.GenerateBiomes();

            var formations = Formations(biomes);
            bool up = false, down = false;
            foreach (var f in formations)
            {
                Vector3 root = f[0].Center, tip = f[^1].Center;
                bool growsUp = tip.y > root.y;
                // Each kind grows only in the biome that has it enabled.
                Assert.Same(growsUp ? mites : tites, biomes.GetBiomeAt(root));
                // It tapers to a point at its full length (heightRange starts at 1.5 m).
                Assert.True(f[^1].Radius < f[0].Radius * 0.5f);
                Assert.True(Vector3.Distance(root, tip) >= 1.5f, $"{root} to {tip}");
                // And it is terrain geometry: a ray along its axis toward the root stops on it well
                // before the floor / ceiling it grew from.
                Vector3 dir = growsUp ? Vector3.down : Vector3.up;
                // Formations with no rock within 6 m of a ray starting 2 m past the tip are
                // skipped and don't count toward up or down.
                if (!Physics.Raycast(tip - dir * 2f, dir, out RaycastHit hit, 6f)) continue;
                Assert.True(Mathf.Abs(hit.point.y - root.y) > 0.5f, $"{hit.point} vs root {root}");
                if (growsUp) up = true; else down = true;
            }
            // Each kind must have passed the raycast check at least once.
            Assert.True(up && down);

            // The same seed repeats the same operations; maxSpeleothems caps the formations.
            var first = biomes.BakedSpeleothems.ToList();
            biomes.GenerateSpeleothems();
            // Same seed and settings: the operations must be equal element by element.
            Assert.Equal(first, biomes.BakedSpeleothems);
            biomes.maxSpeleothems = 2;
            biomes.GenerateSpeleothems();
            // Counted with Formations, so the cap limits whole formations, not individual
            // operations.
            Assert.Equal(2, Formations(biomes).Count);

            // Where a stalactite and a stalagmite of one column would meet, a pillar joins them.
            mites.stalactites = tites.stalagmites = Kind(true, 3f, 1f);
            // The cap is raised again so that the earlier limit of 2 can't hide the pillars.
            biomes.maxSpeleothems = 400;
            biomes.GenerateSpeleothems();
            var pillar = Formations(biomes).First();
            Vector3 bottom = pillar[0].Center, top = pillar[^1].Center;
            // A top more than 1 m above the base and still over 0.5 m thick shows a column rather
            // than a tapering point.
            Assert.True(top.y > bottom.y + 1f && pillar[^1].Radius > 0.5f);
            Vector3 mid = (bottom + top) * 0.5f;
            // A ray from 3 m east of the midpoint toward the axis must hit solid rock east of the
            // axis, i.e. the pillar's side.
            Assert.True(Physics.Raycast(mid + Vector3.right * 3f, Vector3.left, out RaycastHit side, 3f));
            Assert.True(side.point.x > mid.x);

            biomes.ClearSpeleothems();
            Assert.Equal(0, biomes.SpeleothemOpCount);
        }

        [Fact]
        public void Props_AreInstancedFromPlacements_HonourGroups_AndClear()
        {
            var biomes = World();
            // Empty objects saved as prefab assets; the test only checks each prefab's identity
            // and its instances' names.
            var floorPrefab = PrefabUtility.SaveAsPrefabAsset(new GameObject("Mushroom"), "Assets/Mushroom.prefab");
            var ceilingPrefab = PrefabUtility.SaveAsPrefabAsset(new GameObject("Crystal"), "Assets/Crystal.prefab");
            var profile = Profile("Grotto", Color.gray);
            profile.propDensity = 1f;
            // The floor group is capped at 3. The ceiling group has maxCount 0, yet the asserts
            // below expect more than three ceiling props.
            profile.propGroups = new[]
            {
                Group(floorPrefab, PropSurface.Floor, 3),
                Group(ceilingPrefab, PropSurface.Ceiling, 0),
            };
            biomes.biomeProfiles = new List<BiomeProfile> { profile };
            biomes.generateProps = true;

            biomes.GenerateBiomes();

            var placements = biomes.PropPlacements;
            Assert.Equal(3, placements.Count(p => p.prefab == floorPrefab));
            Assert.True(placements.Count(p => p.prefab == ceilingPrefab) > 3);
            foreach (var p in placements)
            {
                // Floor props sit on floors, ceiling props hang from ceilings (rays hit front faces only).
                Vector3 toRock = p.prefab == floorPrefab ? Vector3.down : Vector3.up;
                // The ray starts 0.5 m on the open side and runs 1 m toward the rock, so a hit
                // puts the prop within about 0.5 m of a surface facing it.
                Assert.True(Physics.Raycast(p.position - toRock * 0.5f, toRock, 1f));
            }
            var root = biomes.PropRoot;
            Assert.Equal("Props (generated)", root.name);
            Assert.Same(biomes.transform, root.parent);
            Assert.Equal(placements.Count, root.childCount);
            for (int i = 0; i < placements.Count; i++)
            {
                var instance = root.GetChild(i);
                // Children are matched to placements by index, so instancing keeps the placement
                // order.
                Assert.Equal(placements[i].prefab.name + "(Clone)", instance.name);
                Assert.Equal(placements[i].position, instance.position);
                // The placement's scale is applied uniformly to each instance's local scale.
                Assert.Equal(Vector3.one * placements[i].scale, instance.localScale);
            }

            // The holder isn't saved: enabling the module again rebuilds it from the placements.
            Object.DestroyImmediate(root.gameObject);
            biomes.enabled = false;
            biomes.enabled = true;
            Assert.True(biomes.PropRoot != null);
            Assert.Equal(placements.Count, biomes.PropRoot.childCount);

            biomes.ClearProps();
            Assert.Equal(0, biomes.PropCount);
            // After clearing, the holder is gone as well as the placements.
            Assert.Null(biomes.PropRoot);
            Assert.DoesNotContain(biomes.GetComponentsInChildren<Transform>(), t => t.name == "Props (generated)");

            // A prefab scaled at its root stands on its spawned size: a 1 m box at root scale 2 is lifted by the placement's scale.
            var boulder = new GameObject("Boulder");
            boulder.transform.localScale = Vector3.one * 2f;
            boulder.AddComponent<BoxCollider>();
            profile.propGroups = new[] { Group(PrefabUtility.SaveAsPrefabAsset(boulder, "Assets/Boulder.prefab"), PropSurface.Floor, 1) };
            // The scene object is destroyed once saved, so only the prefab asset is left to
            // instance.
            Object.DestroyImmediate(boulder);
            biomes.GenerateProps();
            var placed = Assert.Single(biomes.PropPlacements);
            Assert.True(Physics.Raycast(placed.position, Vector3.down, out RaycastHit floor, 5f));
            // Example: at placement scale 1.5 the floor must be more than 1.275 m below the placed
            // position; the 0.85 factor leaves some slack.
            Assert.True(floor.distance > placed.scale * 0.85f, $"{floor.distance} at scale {placed.scale}");
        }

        /// <summary>
        /// Frequency 1, spacing 1 and a single prefab of weight 1 with a scale range of 1 to 2.
        /// </summary>
        static PropGroup Group(GameObject prefab, PropSurface surface, int max) => new PropGroup
        {
            enabled = true, frequency = 1f, maxCount = max, spacing = 1f, surfaces = surface,
            prefabs = new[] { new BiomePropPrefab { prefab = prefab, weight = 1f, scaleRange = new Vector2(1f, 2f) } },
        };
    }
}
