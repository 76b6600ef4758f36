/*
 * Tests the ore module on a small world with chambers. It covers where deposits are placed (by
 * profile, surface and biome), their visuals and materials, mining chunk by chunk, harvesting by
 * digs, how mined ore carries across Play sessions with the same seed, and timed refill. Every
 * test builds its world through the World helper, which adds the module, applies per-test settings
 * and generates the landscape; the cave network and ore are generated afterwards. Results are read
 * through Deposits, DepositCount and VisualRoot, whose children line up index by index with the
 * deposit list. The ChunkMined and Harvested events record what mining removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class OreTests
    {
        [Fact]
        public void OreGrowsOnlyWhereItsSurfaceAndBiomeAllowItKeepsSpacingAndTheCapAndIsShown()
        {
            var ore = World();
            var biomes = ore.gameObject.AddComponent<BiomeModule>();
            biomes.generateSpeleothems = false;
            biomes.generateProps = false;
            // Only the first biome allows iron, and only the second allows crystal and rare nodes,
            // so the per-deposit biome check can catch an ore placed in the wrong zone.
            biomes.biomeProfiles = new List<BiomeProfile> { Biome(OreType.Iron), Biome(OreType.Crystal, OreType.RareNode) };
            // Iron is kept to walls and spaced at least 4 m apart. Crystal is kept off walls and
            // glows. The gem is drawn from a prefab instead of a generated mesh.
            var iron = Profile("Iron", OreType.Iron, OreKind.MetalVein, p => { p.onFloor = p.onCeiling = false; p.minSpacing = 4f; p.pieceLength = new Vector2(2f, 2.5f); });
            var crystal = Profile("Crystal", OreType.Crystal, OreKind.CrystalCluster, p => { p.onWalls = false; p.emissionColor = Color.cyan; p.emissionIntensity = 2f; });
            var gem = Profile("Gem", OreType.RareNode, OreKind.Gem, p => { p.renderMode = OreRenderMode.Prefab; p.prefabOverride = GemPrefab(); });
            ore.oreProfiles = new List<OreProfile> { null, iron, crystal, gem };   // an empty slot keeps each deposit on its profile
            ore.density = 1f;
            ore.probeStep = 1f;
            ore.raysPerProbe = 8;
            ore.GetComponent<CaveNetworkModule>().GenerateNetwork();
            biomes.GenerateBiomes();

            ore.GenerateOre();

            var deposits = ore.Deposits.ToList();
            // Each of the three profiles must place at least one deposit.
            Assert.All(new[] { iron, crystal, gem }, p => Assert.Contains(deposits, d => d.tag == p.tag));
            foreach (var d in deposits)
            {
                // profileIndex counts the empty first slot, so it is never 0 here; a null profile
                // would throw on p.tag.
                var p = ore.oreProfiles[d.profileIndex];
                Assert.Equal(p.tag, d.tag);
                Assert.True(p.FitsSurface(d.normal));
                // The rock's surface lies `embed` above the deposit along its normal, in a biome that allows the ore.
                Assert.True(Physics.Raycast(d.position + d.normal * (p.embed + 0.5f), -d.normal, out var wall, 1f));
                // The ray starts 0.5 m beyond the embed offset, so a hit at about 0.5 m puts the
                // rock surface exactly embed above the deposit.
                Assert.InRange(wall.distance, 0.45f, 0.55f);
                Assert.True(biomes.GetBiomeAt(wall.point).AllowsOre(p.oreType));
                // Every pair of deposits sharing a tag is checked, so no two are closer than their
                // profile's minSpacing.
                Assert.All(deposits.Where(e => e.tag == d.tag && !e.Equals(d)), e => Assert.True(Vector3.Distance(d.position, e.position) >= p.minSpacing));
            }

            // One visual per deposit, seated on it with +Y along the normal.
            Assert.Equal(deposits.Count, ore.VisualRoot.childCount);
            // Visual i belongs to deposit i, so visuals must be created in deposit order.
            for (int i = 0; i < deposits.Count; i++)
            {
                var v = ore.VisualRoot.GetChild(i);
                Assert.True(Vector3.Distance(deposits[i].position, v.position) < 1e-4f);
                // A dot product above 0.999 allows about 2.6° between the visual's up axis and the
                // surface normal.
                Assert.True(Vector3.Dot(v.up, deposits[i].normal) > 0.999f);
            }
            var veinVisual = Visual(ore, deposits, iron);
            var vein = veinVisual.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(vein.bounds.size.x > 2f * vein.bounds.size.y);   // lies along the surface
            var veinMat = veinVisual.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(iron.baseColor, veinMat.GetColor("_BaseColor"));
            Assert.False(veinMat.IsKeywordEnabled("_EMISSION"));
            var crystalVisual = Visual(ore, deposits, crystal);
            var cluster = crystalVisual.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(cluster.bounds.max.y > crystal.pieceLength.x && cluster.bounds.min.y < 0f);   // spikes rise off a buried core
            var glow = crystalVisual.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.True(glow.IsKeywordEnabled("_EMISSION"));
            // The emission colour is the profile colour times its intensity: cyan × 2.
            Assert.Equal(Color.cyan * 2f, glow.GetColor("_EmissionColor"));
            Assert.NotNull(Visual(ore, deposits, gem).Find("Facet"));   // the prefab's own hierarchy
            // In prefab render mode the visual is the prefab instance, with no generated mesh
            // filter on it.
            Assert.Null(Visual(ore, deposits, gem).GetComponent<MeshFilter>());

            // The same seed gives the same deposits; the cap stops placement.
            ore.GenerateOre();
            // Regenerating with the same seed gives an identical deposit list, in the same order.
            Assert.Equal(deposits, ore.Deposits);
            ore.maxDeposits = 4;
            ore.GenerateOre();
            // With the cap at 4, placement stops at four deposits, and each gets one visual.
            Assert.Equal(4, ore.DepositCount);
            Assert.Equal(4, ore.VisualRoot.childCount);
        }

        [Fact]
        public void MiningTakesADepositChunkByChunkAndADigHarvestsTheDepositsInItsSphere()
        {
            var ore = World();
            ore.GetComponent<CaveNetworkModule>().GenerateNetwork();
            TestWorld.Play();
            ore.GenerateOre();
            var mined = new List<OreDeposit>();
            var harvested = new List<OreDeposit>();
            ore.ChunkMined += mined.Add;
            ore.Harvested += harvested.Add;

            var d = ore.Deposits[0];
            var visual = ore.VisualRoot.GetChild(0);
            int count = ore.DepositCount, total = d.chunksLeft;
            Assert.True(total > 1);
            // Each pass mines one chunk, counting the remainder down from total − 1 to 1. For
            // example, total 4 gives passes that leave 3, 2 and 1; the last chunk is mined after
            // the loop.
            for (int left = total - 1; left > 0; left--)
            {
                float before = visual.localScale.x;
                // A point 0.2 m off the deposit with a 0.3 m radius reaches it; 2 m off does not.
                Assert.True(ore.MineAt(d.position + d.normal * 0.2f, 0.3f, out var chunk, out bool depleted));
                Assert.Equal(left, chunk.chunksLeft);
                Assert.False(depleted);
                Assert.True(visual.localScale.x < before);
                // The chunk count is updated in the module's own list as well as in the returned
                // copy.
                Assert.Equal(left, ore.Deposits[0].chunksLeft);
            }
            Assert.False(ore.MineAt(d.position + d.normal * 2f, 0.3f, out _, out _));   // out of reach
            Assert.True(ore.MineAt(d.position, 0.3f, out var last, out bool gone));
            Assert.True(gone);
            Assert.Equal(0, last.chunksLeft);
            // ChunkMined fires for every chunk including the last, while Harvested fires once,
            // when the deposit is emptied.
            Assert.Equal(total, mined.Count);
            Assert.Equal(d.position, Assert.Single(harvested).position);
            Assert.Equal(count - 1, ore.DepositCount);
            TestWorld.Step(1);
            // The destroyed visual compares equal to null only after a frame has passed.
            Assert.True(visual == null);

            // The nearest deposit to a point, then a dig around it takes every deposit in its sphere.
            var e = ore.Deposits[ore.DepositCount / 2];
            Assert.True(ore.TryGetNearest(e.position + Vector3.up * 0.1f, out var nearest));
            Assert.Equal(e.position, nearest.position);
            // The deposits within 4 m are listed before the dig, because the dig removes them.
            var inSphere = ore.Deposits.Where(x => Vector3.Distance(x.position, e.position) <= 4f).Select(x => x.position).ToList();
            harvested.Clear();
            ore.Landscape.Dig(e.position, 4f);
            Assert.Equal(inSphere.ToHashSet(), harvested.Select(x => x.position).ToHashSet());
            // The extra − 1 is the deposit already emptied by mining above.
            Assert.Equal(count - 1 - inSphere.Count, ore.DepositCount);
            TestWorld.Step(1);
            // Visuals of harvested deposits are gone after one frame.
            Assert.Equal(ore.DepositCount, ore.VisualRoot.childCount);
        }

        [Fact]
        public void MinedOreStaysMinedInTheNextPlayWithTheSameSeedOnly()
        {
            // generateOnStart makes every Play build the ore again from the seed.
            var ore = World(o => o.generateOnStart = true);
            ore.GetComponent<CaveNetworkModule>().GenerateNetwork();
            TestWorld.Play(2);
            Assert.True(ore.DepositCount > 2);
            var fresh = ore.Deposits.ToList();
            var a = fresh[0];
            var b = fresh[1];
            Assert.True(ore.MineAt(a.position, 0.1f));
            // MineAt keeps returning true until nothing at b's position is left to mine.
            while (ore.MineAt(b.position, 0.1f)) { }
            TestWorld.Stop();

            TestWorld.Play(2);
            Assert.Equal(fresh.Count - 1, ore.DepositCount);
            // Only deposit a survives, one chunk short of its fresh count.
            Assert.Equal(a.chunksLeft - 1, ore.Deposits.Single(x => x.position == a.position).chunksLeft);
            Assert.DoesNotContain(ore.Deposits, x => x.position == b.position);
            Assert.Equal(ore.DepositCount, ore.VisualRoot.childCount);
            TestWorld.Stop();

            ore.seed++;
            TestWorld.Play(2);
            Assert.True(ore.DepositCount > 2);
            // Another seed places deposits elsewhere, and none at the mined positions.
            Assert.DoesNotContain(ore.Deposits, x => x.position == a.position || x.position == b.position);
            TestWorld.Stop();
            ore.seed--;
            TestWorld.Play(2);
            // Going back to the first seed brings back its mined state.
            Assert.Equal(fresh.Count - 1, ore.DepositCount);
        }

        [Fact]
        public void RefillRegrowsMinedOreOneChunkATickUpToTheMaxFraction()
        {
            // One chunk returns every 2 s, up to half of a deposit's fresh chunks.
            var ore = World(o => { o.refillIntervalSeconds = 2f; o.refillChunksPerTick = 1; o.refillMaxFraction = 0.5f; });
            ore.GetComponent<CaveNetworkModule>().GenerateNetwork();
            TestWorld.Play();
            ore.GenerateOre();
            var fresh = ore.Deposits.ToList();
            var a = fresh[0];
            // b needs at least 3 chunks so that, mined down to 1, it is below its ceiling: 3 × 0.5
            // rounds up to 2.
            var b = fresh.Skip(1).First(x => x.chunksLeft >= 3);
            while (ore.MineAt(a.position, 0.1f)) { }
            while (ore.Deposits.Single(x => x.position == b.position).chunksLeft > 1) ore.MineAt(b.position, 0.1f);
            // Sums chunks at the deposit's position, so a deposit that is gone counts as 0.
            int Left(OreDeposit d) => ore.Deposits.Where(x => x.position == d.position).Sum(x => x.chunksLeft);

            // 15 × 0.1 s is 1.5 s, short of the 2 s interval.
            TestWorld.Step(15, 0.1f);   // 1.5 s: not yet
            Assert.Equal(0, Left(a));
            TestWorld.Step(6, 0.1f);    // the first tick: the first mined deposit in generation order comes back
            Assert.Equal(1, Left(a));
            // With one chunk per tick, only a, the earlier in generation order, regrows, so b
            // stays at 1.
            Assert.Equal(1, Left(b));
            // a's visual is back, so the visual count matches the fresh list again.
            Assert.Equal(fresh.Count, ore.VisualRoot.childCount);

            // 20 s more gives ten more ticks.
            TestWorld.Step(100, 0.2f);
            Assert.Equal(Ceiling(a), Left(a));
            Assert.Equal(Ceiling(b), Left(b));
            // Deposits that were never mined are left exactly as generated.
            Assert.Equal(fresh.Where(x => x.position != a.position && x.position != b.position), ore.Deposits.Where(x => x.position != a.position && x.position != b.position));

            // For example, a deposit of 5 chunks regrows only to ⌈2.5⌉ = 3.
            int Ceiling(OreDeposit d) => Mathf.CeilToInt(d.chunksLeft * 0.5f);
        }

        /// <summary>
        /// Creates a world with chambers and ore, applies any settings before the landscape is
        /// generated, and returns the ore module.
        /// </summary>
        static OreModule World(Action<OreModule> configure = null)
        {
            var world = TestWorld.Create();
            world.gameObject.AddComponent<ChambersModule>();
            // Chamber radii of 2 to 2.5 m fit the small world.
            world.GetComponent<CaveNetworkModule>().chamberRadius = new Vector2(2f, 2.5f);   // rooms that fit the small world
            var ore = world.gameObject.AddComponent<OreModule>();
            configure?.Invoke(ore);
            world.GenerateLandscape();
            return ore;
        }

        static BiomeProfile Biome(params OreType[] ores)
        {
            var b = ScriptableObject.CreateInstance<BiomeProfile>();
            b.oreTypes = ores.ToList();
            return b;
        }

        /// <summary>
        /// minSpacing is set to 2 before configure, so a profile's own settings can override it.
        /// </summary>
        static OreProfile Profile(string tag, OreType type, OreKind kind, Action<OreProfile> configure)
        {
            var p = ScriptableObject.CreateInstance<OreProfile>();
            p.tag = tag;
            p.oreType = type;
            p.kind = kind;
            p.minSpacing = 2f;
            configure(p);
            return p;
        }

        static GameObject GemPrefab()
        {
            var go = new GameObject("Gem");
            new GameObject("Facet").transform.SetParent(go.transform, false);
            // Saves the object as a prefab asset and destroys the scene copy, so only the asset
            // remains.
            var prefab = PrefabUtility.SaveAsPrefabAsset(go, "Assets/Gem.prefab");
            UnityEngine.Object.DestroyImmediate(go);
            return prefab;
        }

        /// <summary>
        /// Returns the visual of the first deposit with the profile's tag.
        /// </summary>
        static Transform Visual(OreModule ore, List<OreDeposit> deposits, OreProfile profile)
            => ore.VisualRoot.GetChild(deposits.FindIndex(d => d.tag == profile.tag));
    }
}
