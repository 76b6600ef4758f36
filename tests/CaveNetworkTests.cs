using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class CaveNetworkTests
    {
        [Fact]
        public void GenerateNetworkCarvesAConnectedNetworkUnderTheSurface()
        {
            var world = TestWorld.Create();
            var net = world.gameObject.AddComponent<CaveNetworkModule>();
            world.GenerateLandscape();
            var ground = world.GetComponent<DensityGenerator>();

            net.GenerateNetwork();

            var g = net.Network;
            Assert.True(g.NodeCount > 2);
            Assert.All(g.nodes, n => Assert.True(n.position.y < ground.SurfaceHeight(n.position.x, n.position.z) - n.radius));
            var reached = new HashSet<int> { 0 };
            for (int grown = 1; grown > 0;)
            {
                grown = 0;
                foreach (var e in g.edges)
                    if (reached.Contains(e.a) != reached.Contains(e.b)) { reached.Add(e.a); reached.Add(e.b); grown++; }
            }
            Assert.Equal(g.NodeCount, reached.Count);

            // A plain tunnel was rock; now a ray runs its length through air.
            var edge = PlainTunnel(g);
            Vector3 a = g.nodes[edge.a].position, b = g.nodes[edge.b].position;
            Assert.True(ground.Sample((a + b) * 0.5f) > 0f);
            Assert.False(Physics.Raycast(a, b - a, Vector3.Distance(a, b)));
            AssertCeilingOver(net, edge);
        }

        [Fact]
        public void ANetworkGeneratedBeforePlayIsCarvedWhenPlayBuildsTheTerrain()
        {
            var world = TestWorld.Create();
            TestWorld.Set(world, "saveLandscapeInEditor", false);
            var net = world.gameObject.AddComponent<CaveNetworkModule>();
            net.GenerateNetwork();
            // Entering Play reloads the scene: the deformer's runtime edits are gone, only the baked ones saved.
            world.Deformer.SetBakedOperations(new List<LandscapeDeformOperation>(), false);

            TestWorld.Play();

            AssertCeilingOver(net, PlainTunnel(net.Network));
        }

        [Fact]
        public void TheSameSeedGivesTheSameGraph()
        {
            var net = Generate(n => n.seed = 99);
            string first = JsonUtility.ToJson(net.Network);

            net.GenerateNetwork();
            Assert.Equal(first, JsonUtility.ToJson(net.Network));

            net.seed = 100;
            net.GenerateNetwork();
            Assert.NotEqual(first, JsonUtility.ToJson(net.Network));
        }

        [Fact]
        public void MaxNodesIsAHardCap()
        {
            var net = Generate(n => { n.coverage = 1f; n.maxNodes = 5; });
            Assert.Equal(5, net.Network.NodeCount);
        }

        [Fact]
        public void ShaftsComeOnlyWithVerticalityAndUseTheShaftProfile()
        {
            var net = Generate(n => { n.coverage = 1f; n.verticality = 0f; });
            Assert.DoesNotContain(net.Network.edges, e => e.vertical);
            Assert.True(net.Network.nodes.Select(n => n.level).Distinct().Count() > 1);   // levels joined by slopes

            net.verticality = 1f;
            net.shaftProfile = Profile(TunnelCrossSection.Ellipse);
            net.GenerateNetwork();
            var g = net.Network;
            var shafts = g.edges.Where(e => e.vertical).ToList();
            Assert.NotEmpty(shafts);
            foreach (var e in shafts)
            {
                Vector3 a = g.nodes[e.a].position, b = g.nodes[e.b].position;
                Assert.Equal(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
                Assert.NotEqual(g.nodes[e.a].level, g.nodes[e.b].level);
                // Down the shaft, away from its ends, the spheres are the ellipse's pair beside the axis.
                var inside = net.BakedNetwork.Where(op => Mathf.Abs(op.center.y - (a.y + b.y) * 0.5f) < Mathf.Abs(a.y - b.y) * 0.5f - e.radius * 1.5f
                    && new Vector2(op.center.x - a.x, op.center.z - a.z).magnitude < e.radius).ToList();
                Assert.NotEmpty(inside);
                Assert.All(inside, op => Assert.Equal(0.45f * e.radius, new Vector2(op.center.x - a.x, op.center.z - a.z).magnitude, 3));
            }
        }

        [Fact]
        public void EachCrossSectionCarvesItsShape()
        {
            var net = Generate(n => { n.maxNodes = 2; n.verticality = 0f; n.chamberChance = 0f; });
            foreach (var section in Enum.GetValues<TunnelCrossSection>())
            {
                net.profiles = new List<TunnelProfile> { Profile(section) };
                net.GenerateNetwork();
                var g = net.Network;
                var e = Assert.Single(g.edges);
                Vector3 a = g.nodes[e.a].position, dir = (g.nodes[e.b].position - a).normalized;
                Vector3 side = Vector3.Cross(Vector3.up, dir).normalized, up = Vector3.Cross(dir, side);
                // Each sphere across the tunnel, in tunnel radii: (sideways, up, radius).
                var s = net.BakedNetwork.Select(op => new Vector3(Vector3.Dot(op.center - a, side), Vector3.Dot(op.center - a, up), op.radius) / e.radius).ToList();
                float Floor(float x) => s.Where(q => Mathf.Abs(q.x - x) < q.z).Min(q => q.y - Mathf.Sqrt(q.z * q.z - (q.x - x) * (q.x - x)));
                float halfWidth = s.Max(q => Mathf.Abs(q.x) + q.z), halfHeight = (s.Max(q => q.y + q.z) - Floor(0f)) * 0.5f;
                switch (section)
                {
                    case TunnelCrossSection.Round: Assert.Equal(1f, halfWidth, 3); Assert.Equal(1f, halfHeight, 3); break;
                    case TunnelCrossSection.Ellipse: Assert.True(halfWidth > halfHeight * 1.3f); break;
                    case TunnelCrossSection.Mine: Assert.Equal(Floor(0f), Floor(-0.5f), 3); Assert.Equal(Floor(0f), Floor(0.5f), 3); break;
                    case TunnelCrossSection.Keyhole: Assert.True(Floor(0f) < Floor(0.4f) - 0.5f && Floor(0f) < Floor(-0.4f) - 0.5f); break;
                    case TunnelCrossSection.Organic: Assert.True(s.Select(q => q.z).Distinct().Count() > s.Count / 2); break;
                }
            }
        }

        [Fact]
        public void ChamberChanceMakesRoomsWhoseCategoriesBiomesClaim()
        {
            var net = Generate(n => { n.coverage = 1f; n.chamberChance = 0f; }, chambers: true);
            var chambers = net.GetComponent<ChambersModule>();
            Assert.Empty(chambers.Rooms);
            Assert.Empty(chambers.BakedChambers);

            net.chamberChance = 1f;
            net.GenerateNetwork();
            var g = net.Network;
            Assert.Equal(g.NodeCount, chambers.Rooms.Count);
            Assert.All(chambers.Rooms, r => Assert.Equal(g.nodes[r.node].position, r.center));
            // A room is carved at its node's radius, drawn from chamberRadius, unless it was shrunk to keep a metre
            // off the world's floor and sides: then it is near them (a room's shapes reach at most ~3.2 radii).
            foreach (var r in chambers.Rooms)
            {
                float drawn = g.nodes[r.node].radius, wall = Mathf.Min(r.center.y + 16f, 16f - Mathf.Max(Mathf.Abs(r.center.x), Mathf.Abs(r.center.z)));
                Assert.InRange(drawn, net.chamberRadius.x, net.chamberRadius.y);
                Assert.True(r.Radius == drawn || r.Radius < drawn && wall < 3.2f * drawn + net.wallNoise + 1f, $"{r.center} r {r.Radius}");
            }
            Assert.NotEmpty(chambers.BakedChambers);

            // One biome per category, each claiming only its own: every room seeds a zone of its claimer.
            var biomes = Enum.GetValues<ChamberCategory>().Select(c =>
            {
                var p = ScriptableObject.CreateInstance<BiomeProfile>();
                p.claimsRoomCategories = new[] { c };
                return p;
            }).ToList();
            var zones = BiomeMap.Assign(g, chambers.Rooms, biomes, 1, 64, new System.Random(1));
            Assert.Equal(1 + chambers.Rooms.Count, zones.Count);
            for (int i = 0; i < chambers.Rooms.Count; i++)
            {
                Assert.Equal(chambers.Rooms[i].center, zones[1 + i].seed);
                Assert.True(zones[1 + i].profile.Claims(chambers.Rooms[i].category));
            }
        }

        [Fact]
        public void NoTunnelOrRoomCarvingReachesTheWorldsFloorSidesOrSurface()
        {
            foreach (var (seed, coverage, chance, maxNodes) in new[] { (2024, 0.8f, 0.35f, 30), (555, 0.45f, 0.6f, 18) })
            {
                var net = GenerateInside(new Vector3Int(3, 3, 3), 14f, true, n =>
                {
                    (n.seed, n.coverage, n.chamberChance, n.maxNodes) = (seed, coverage, chance, maxNodes);
                    n.tunnelRadius = new Vector2(1.5f, 2.1f);
                });
                Assert.NotEmpty(net.GetComponent<ChambersModule>().Rooms);
            }

            // The default world (4×2×4 chunks of 16 m) with the modules' defaults keeps a network of its size:
            // the rooms keep their own wall instead of thickening the whole network's. Without a Chambers
            // module the network's own chamber spheres keep inside too. Under the surface a Dome's vault keeps its roof (seed 1).
            foreach (var (seed, withChambers) in new[] { (1, true), (99, true), (99, false), (2024, false) })
            {
                var net = GenerateInside(new Vector3Int(4, 2, 4), 16f, withChambers, n => n.seed = seed);
                Assert.True(net.Network.NodeCount >= 20, $"seed {seed}");
                if (withChambers) Assert.True(net.GetComponent<ChambersModule>().Rooms.Count > 1, $"seed {seed}");
                else Assert.Contains(net.Network.nodes, n => n.type == CaveNodeType.Chamber);
            }
        }

        // A network (with a Chambers module's rooms or its own chamber spheres) in a world of chunks × size metres
        // around the origin; every carve op keeps its radius, wall noise and soft rim inside the world's floor and sides,
        // and its radius and wall noise under the surface.
        static CaveNetworkModule GenerateInside(Vector3Int chunks, float size, bool withChambers, Action<CaveNetworkModule> configure)
        {
            var world = TestWorld.Create();
            TestWorld.Set(world.MeshGenerator, "numChunks", chunks);
            TestWorld.Set(world.MeshGenerator, "boundsSize", size);
            var net = world.gameObject.AddComponent<CaveNetworkModule>();
            var chambers = withChambers ? world.gameObject.AddComponent<ChambersModule>() : null;
            configure(net);
            net.GenerateNetwork();
            Vector3 half = new Vector3(chunks.x, chunks.y, chunks.z) * (size * 0.5f);
            foreach (var op in net.BakedNetwork.Concat(chambers != null ? chambers.BakedChambers : new LandscapeDeformOperation[0]))
            {
                Vector3 c = op.center;
                float room = Mathf.Min(c.y + half.y, Mathf.Min(half.x - Mathf.Abs(c.x), half.z - Mathf.Abs(c.z)));
                Assert.True(room >= op.radius + Mathf.Abs(op.noiseAmplitude) + op.blendMargin, $"seed {net.seed}: {c} r {op.radius}");
                float surface = world.GetComponent<DensityGenerator>().SurfaceHeight(c.x, c.z);
                Assert.True(c.y + op.radius + Mathf.Abs(op.noiseAmplitude) < surface, $"seed {net.seed}: {c} r {op.radius} under {surface}");
            }
            return net;
        }

        static CaveNetworkModule Generate(Action<CaveNetworkModule> configure, bool chambers = false)
        {
            var world = TestWorld.Create();
            var net = world.gameObject.AddComponent<CaveNetworkModule>();
            if (chambers) world.gameObject.AddComponent<ChambersModule>();
            configure(net);
            net.GenerateNetwork();
            return net;
        }

        static TunnelProfile Profile(TunnelCrossSection section)
        {
            var p = ScriptableObject.CreateInstance<TunnelProfile>();
            p.crossSection = section;
            return p;
        }

        static CaveNetworkEdge PlainTunnel(CaveNetworkGraph g)
            => g.edges.First(e => !e.vertical && g.nodes[e.a].type != CaveNodeType.Chamber && g.nodes[e.b].type != CaveNodeType.Chamber);

        // The terrain has a carved ceiling just over the middle of the tunnel (a ray from inside rock hits nothing).
        static void AssertCeilingOver(CaveNetworkModule net, CaveNetworkEdge edge)
        {
            var mid = (net.Network.nodes[edge.a].position + net.Network.nodes[edge.b].position) * 0.5f;
            Assert.True(Physics.Raycast(mid, Vector3.up, out var ceiling, 10f));
            Assert.InRange(ceiling.distance, edge.radius * 0.5f, edge.radius + net.wallNoise + 1f);
        }
    }
}
