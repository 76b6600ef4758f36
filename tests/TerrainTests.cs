/*
 * Checks the cave terrain end to end on the small world TestWorld.Create builds: meshes built on
 * Play, colliders and materials, the marching-cubes polygonizer on its own, binding of a volume
 * baked before Play, inspector-driven remakes, sun dimming, WebGL diagnostics and frame-spread
 * building. Each test starts from a fresh scene, drives Play and frames through TestWorld, then
 * checks results by raycasting down onto the colliders or by comparing mesh references taken
 * before and after. A changed mesh reference is the sign that a chunk was rebuilt. Tests that
 * switch Application.platform to WebGL set it back in a finally block so later tests run as the
 * editor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class TerrainTests
    {
        [Fact]
        public void PlayBuildsChunksWhoseSurfaceIsAtTheDensityHeight()
        {
            var world = TestWorld.Create();
            TestWorld.Play();

            var chunks = world.GetComponentsInChildren<Chunk>();
            // Eight chunks come from TestWorld's 2×2×2 numChunks.
            Assert.Equal(8, chunks.Length);
            Assert.True(world.MeshGenerator.IsGenerated);
            Assert.True(chunks.Sum(c => c.GetComponent<MeshFilter>().sharedMesh.triangles.Length) > 0);
            // Every chunk's collider must share its render mesh, so the raycasts below hit the
            // drawn surface.
            Assert.All(chunks, c => Assert.Same(c.GetComponent<MeshFilter>().sharedMesh, c.GetComponent<MeshCollider>().sharedMesh));
            Assert.All(chunks, c => Assert.Same(world.MeshGenerator.Material, c.GetComponent<MeshRenderer>().sharedMaterial));

            var density = world.GetComponent<DensityGenerator>();
            // The sample points are spread across different quadrants, and none is a whole-metre
            // value.
            foreach (var (x, z) in new[] { (-9.3f, 4.1f), (5.5f, -12.7f), (13.2f, 13.9f) })
            {
                Assert.True(TestWorld.Down(x, z, out var hit));
                Assert.NotNull(hit.collider.GetComponent<Chunk>());
                // The ray must land within 0.15 m of the height the density generator reports,
                // which allows for cell interpolation at 1 m cells.
                Assert.Equal(density.SurfaceHeight(x, z), hit.point.y, 0.15f);
            }
        }

        [Fact]
        public void ABallPolygonizesIntoAClosedMeshFacingOutward()
        {
            const int n = 10;
            // The index runs x fastest, then y, then z, so i = x + n*(y + n*z). The density is
            // positive inside a ball of radius 3.2 and negative outside.
            var density = new float[n * n * n];
            // The ball spans 1.1 to 7.8 on every axis, inside the 0..9 grid, so no face is cut by
            // the grid edge and the surface must close.
            var center = new Vector3(4.3f, 4.5f, 4.6f);
            for (int z = 0, i = 0; z < n; z++)
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++, i++)
                density[i] = 3.2f - (new Vector3(x, y, z) - center).magnitude;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();

            MarchingCubes.Polygonize(density, n, n, n, Vector3.zero, 1f, vertices, triangles);

            Assert.NotEmpty(triangles);
            var edges = new HashSet<(int, int)>();
            for (int t = 0; t < triangles.Count; t += 3)
            {
                Vector3 a = vertices[triangles[t]], b = vertices[triangles[t + 1]], c = vertices[triangles[t + 2]];
                // The cross product's winding normal must point away from the ball's centre, as
                // seen from the triangle's centroid, so every face looks outward.
                Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), (a + b + c) / 3f - center) > 0f);
                for (int k = 0; k < 3; k++)
                    Assert.True(edges.Add((triangles[t + k], triangles[t + (k + 1) % 3])));   // each directed edge once
            }
            // Every directed edge having its reverse means each edge joins exactly two oppositely
            // wound triangles, which makes the mesh watertight and consistently oriented.
            Assert.All(edges, e => Assert.Contains((e.Item2, e.Item1), edges));              // and its twin: closed
        }

        [Fact]
        public void StartBindsABakedVolumeAndRebuildsOnlyWhatLoadedDiggingTouches()
        {
            // Nothing built before Play: nothing to bind, so Start builds.
            var world = TestWorld.Create();
            // With no chunks built there is nothing to bind, so the call returns false.
            Assert.False(world.MeshGenerator.BindBakedVolume());
            world.SaveLandscapeInEditor = false;   // chunks kept out of the scene file don't count as baked
            world.GenerateLandscape();
            Assert.False(world.MeshGenerator.BindBakedVolume());
            world.SaveLandscapeInEditor = true;

            // Chunks kept in the scene before Play are bound; only the chunk the saved dig reaches is rebuilt.
            world.GenerateLandscape();
            // The snapshot is taken by mesh reference, keyed by chunk coordinate, to detect which
            // chunks Play rebuilds.
            var before = world.GetComponentsInChildren<Chunk>().ToDictionary(c => c.coord, c => c.GetComponent<MeshFilter>().sharedMesh);
            LandscapeDestructionStore.Save(world.SaveId, new[] { LandscapeDeformOperation.Carve(new Vector3(-8f, 8f, -8f), 2f, 1f, 0.5f, 0f, 1f) });
            TestWorld.Play();
            var after = world.GetComponentsInChildren<Chunk>();
            Assert.Equal(8, after.Length);
            foreach (var c in after)
                Assert.Equal(c.coord == new Vector3Int(0, 1, 0), before[c.coord] != c.GetComponent<MeshFilter>().sharedMesh);

            // generateOnStart rebuilds every chunk even with a baked volume.
            TestWorld.Stop();
            TestWorld.Set(world, "generateOnStart", true);
            before = after.ToDictionary(c => c.coord, c => c.GetComponent<MeshFilter>().sharedMesh);
            TestWorld.Play();
            // With generateOnStart set, every chunk's mesh is replaced, not just those touched by
            // digging.
            Assert.All(world.GetComponentsInChildren<Chunk>(), c => Assert.NotSame(before[c.coord], c.GetComponent<MeshFilter>().sharedMesh));
        }

        [Fact]
        public void TheColorRampDrivesTheTerrainMaterial()
        {
            var world = TestWorld.Create();
            // Play runs two frames before the material is read.
            TestWorld.Play(2);

            var material = world.GetComponentInChildren<Chunk>().GetComponent<MeshRenderer>().sharedMaterial;
            Assert.NotNull(material.GetTexture("ramp"));
            // Two stacked 16 m chunks give a 32 m vertical extent.
            Assert.Equal(32f, material.GetFloat("boundsY"));
            Assert.Equal(world.ColorRamp.normalOffsetWeight, material.GetFloat("normalOffsetWeight"));

            // A reloaded world (a copy keeps what is saved) rebuilds its chunks with the material its ramp drives.
            var copy = Object.Instantiate(world.gameObject, Vector3.zero, Quaternion.identity).GetComponent<ProceduralWorldGenerator>();
            copy.GenerateLandscape();
            Assert.Same(copy.ColorRamp.material, copy.GetComponentInChildren<Chunk>().GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void AutoRemakeAfterEditRebuildsTheTerrainOnAnInspectorChange()
        {
            var world = TestWorld.Create();
            var net = world.gameObject.AddComponent<CaveNetworkModule>();
            net.GenerateNetwork();
            // A ray cast upward from the network's first node hits the tunnel roof only while the
            // network is carved into the rebuilt terrain.
            bool Tunnel() => Physics.Raycast(net.Network.nodes[0].position, Vector3.up, 30f);   // its roof, seen from inside
            var density = world.GetComponent<NoiseDensityGenerator>();
            float Ground() { Assert.True(TestWorld.Down(3f, 3f, out var hit)); return hit.point.y; }
            float before = Ground();

            TestWorld.Set(density, "groundLevel", 4f);   // 4 m lower, with Auto Remake After Edit off
            // With autoRemakeAfterEdit off, the density change alone leaves the collider surface
            // where it was.
            Assert.Equal(before, Ground());
            TestWorld.Set(world, "autoRemakeAfterEdit", true);   // a change on the generator
            // The comparison uses three decimal places, so the ground must drop by the full 4 m.
            Assert.Equal(before - 4f, Ground(), 3);
            world.Deformer.SetBakedOperations(null, false);   // a reopened scene's deformer holds no module edits
            TestWorld.Set(density, "groundLevel", 8f);   // on a component it brought
            Assert.Equal(before, Ground(), 3);
            // The rebuild still contains the cave network's tunnel even after the deformer's baked
            // operations were cleared.
            Assert.True(Tunnel());
        }

        [Fact]
        public void TheSunIsDimmedInPlayAndRestoredOnDisable()
        {
            var world = TestWorld.Create();
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.intensity = 1.3f;

            TestWorld.Play();
            // The directional light is dimmed to zero during Play, although the test never passes
            // it to the world. Disabling the world restores its 1.3 intensity, and enabling it
            // dims the light again.
            Assert.Equal(0f, sun.intensity);
            world.enabled = false;
            Assert.Equal(1.3f, sun.intensity);
            world.enabled = true;
            Assert.Equal(0f, sun.intensity);
        }

        [Fact]
        public void StartupDiagnosticsAreLoggedOnlyOnTheWebGlPlayer()
        {
            var logs = new List<LogType>();
            // Only messages with the package prefix are counted, so unrelated engine logs don't
            // affect the result.
            Application.LogCallback listen = (message, trace, type) => { if (message.StartsWith("Ultimate Procedural Caves")) logs.Add(type); };
            Application.logMessageReceived += listen;
            try
            {
                TestWorld.Create();
                TestWorld.Play();
                Assert.Empty(logs);

                Application.platform = RuntimePlatform.WebGLPlayer;
                TestWorld.Create();
                TestWorld.Play();
                // A second world on WebGL adds exactly one entry, an error. The first run as the
                // editor logged nothing.
                Assert.Equal(new[] { LogType.Error }, logs);
            }
            finally
            {
                Application.logMessageReceived -= listen;
                Application.platform = RuntimePlatform.LinuxEditor;
            }
        }

        [Fact]
        public void OnTheWebGlPlayerChunksAreBuiltRebuiltAndBakedAFewAFrame()
        {
            var world = TestWorld.Create();   // 8 chunks
            TestWorld.Set(world, "saveLandscapeInEditor", false);   // nothing baked: Play builds the terrain
            var ore = world.gameObject.AddComponent<OreModule>();
            ore.generateOnStart = true;
            ore.NetworkModule.GenerateNetwork();
            var chunks = world.GetComponentsInChildren<Chunk>();
            // old stays null until the snapshot just before Play, and Built and Baked dereference
            // it.
            Mesh[] old = null;
            Mesh MeshOf(Chunk c) => c.GetComponent<MeshFilter>().sharedMesh;
            // Built counts chunks whose mesh reference differs from the snapshot.
            int Built() => Enumerable.Range(0, chunks.Length).Count(i => MeshOf(chunks[i]) != old[i]);
            // Baked counts rebuilt chunks whose collider already points at the new mesh.
            int Baked() => Enumerable.Range(0, chunks.Length).Count(i => MeshOf(chunks[i]) != old[i] && chunks[i].GetComponent<MeshCollider>().sharedMesh == MeshOf(chunks[i]));
            Application.platform = RuntimePlatform.WebGLPlayer;
            try
            {
                old = chunks.Select(MeshOf).ToArray();
                EditorApplication.isPlaying = true;
                for (int frame = 1; frame <= 8; frame++)
                {
                    TestWorld.Step(1);
                    // Two chunks are built per frame, so frames 1 to 4 give 2, 4, 6 and 8, then
                    // the count stays at 8.
                    Assert.Equal(Mathf.Min(2 * frame, 8), Built());   // ChunksPerGenerateFrame
                    // Only one collider bake happens per frame, so baking needs all eight frames.
                    // IsGenerated and the ore deposits turn true only on frame 8.
                    Assert.Equal(frame, Baked());                      // ColliderBakesPerFrame
                    Assert.Equal(frame == 8, world.MeshGenerator.IsGenerated);
                    Assert.Equal(frame == 8, ore.Deposits.Count > 0);
                }
                var spread = ore.Deposits.ToList();
                ore.GenerateOre();   // on the finished terrain: the spread build's ore saw all of it
                // Ore generated during the spread build must match ore regenerated on the finished
                // terrain.
                Assert.Equal(ore.Deposits, spread);

                Assert.True(TestWorld.Down(0f, 0f, out var ground));
                old = chunks.Select(MeshOf).ToArray();
                world.Dig(ground.point, 3f);   // where four chunks meet
                // Dig itself rebuilds nothing in the same frame; all rebuilding is deferred to
                // later frames.
                Assert.Equal(0, Built());
                // A chunk waiting for its collider keeps the ground it had.
                bool Floored() => new[] { -6f, 6f }.All(x => new[] { -6f, 6f }.All(z => TestWorld.Down(x, z, out _)));
                TestWorld.Step(1);
                // The first frame after the dig rebuilds two chunks and bakes one collider, and
                // the ground under all four points still holds.
                Assert.Equal((2, 1), (Built(), Baked()));   // ChunkRebuildsPerFrame
                Assert.True(Floored());
                TestWorld.Step(1);
                Assert.Equal((4, 2), (Built(), Baked()));
                Assert.True(Floored());
                TestWorld.Step(3);
                // Three more frames finish the remaining two bakes, leaving all four rebuilt
                // chunks with baked colliders.
                Assert.Equal((4, 4), (Built(), Baked()));
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxEditor;
            }
        }
    }
}
