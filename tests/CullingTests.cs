/*
 * Plays the scene with a main camera and checks which chunk and ore renderers the culling leaves
 * enabled, by distance and by view direction. Chunks are sorted by x, so Drawn reads the row from
 * west to east as a string of 1s and 0s.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class CullingTests
    {
        [Fact]
        public void CullingHidesFarAndUnseenChunksAndDisablingRestoresThem()
        {
            // A row of four 16 m chunks along x (x -32..32), the ground at y 0; the camera 8 m before its west end.
            var world = TestWorld.Create();
            TestWorld.Set(world.MeshGenerator, "numChunks", new Vector3Int(4, 1, 1));
            TestWorld.Set(world.GetComponent<DensityGenerator>(), "groundLevel", 0f);
            TestWorld.Set(world, "cullViewDistance", 30f);
            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(-40f, 0f, 0f);
            cam.transform.rotation = Quaternion.LookRotation(Vector3.right);
            TestWorld.Play(3);

            var renderers = world.GetComponentsInChildren<Chunk>().OrderBy(c => c.coord.x).Select(c => c.GetComponent<MeshRenderer>()).ToArray();
            string Drawn() => string.Concat(renderers.Select(r => r.enabled ? "1" : "0"));
            Assert.Equal("1100", Drawn());          // nearest points 8 and 24 m away drawn, 40 and 56 m hidden

            var culling = world.GetComponent<CaveCullingSystem>();
            cam.transform.rotation = Quaternion.LookRotation(Vector3.left);
            TestWorld.Step(5);
            Assert.Equal("0000", Drawn());          // behind the camera

            // With view culling off only the 30 m distance applies, so turning away from the row
            // leaves the same two chunks drawn.
            culling.cullOutsideView = false;
            TestWorld.Step(5);
            Assert.Equal("1100", Drawn());          // distance only

            // Disabling the component turns every renderer back on at once, without stepping.
            culling.enabled = false;
            Assert.Equal("1111", Drawn());
        }

        [Fact]
        public void CullingHidesFarOreToo()
        {
            var world = TestWorld.Create();
            var ore = world.gameObject.AddComponent<OreModule>();
            ore.GetComponent<CaveNetworkModule>().GenerateNetwork();
            ore.GenerateOre();
            // A 6 m distance with view culling off, so only distance decides.
            TestWorld.Set(world, "cullViewDistance", 6f);
            TestWorld.Set(world, "cullOutsideView", false);
            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // The camera sits on the first deposit, so at least the renderers there are near.
            cam.transform.position = ore.Deposits[0].position;
            TestWorld.Play(3);

            var visuals = ore.VisualRoot.GetComponentsInChildren<Renderer>();
            // 36 is 6 squared: each renderer must be enabled exactly when the nearest point of its
            // bounds lies within 6 m.
            Assert.All(visuals, r => Assert.Equal(r.bounds.SqrDistance(cam.transform.position) <= 36f, r.enabled));
            // Both states must occur, so the check above isn't passed by everything being on or
            // everything being off.
            Assert.Contains(visuals, r => !r.enabled);
            Assert.Contains(visuals, r => r.enabled);
        }
    }
}
