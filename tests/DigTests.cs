/*
 * Applies sphere edits to a fresh world in Play and measures how far the ground moved. Each test
 * finds the ground with downward raycasts, applies Carve or Fill operations through the world or
 * its deformer, then casts again to see the change. The first test also records every operation
 * from the world's Deformed event, and compares chunk mesh references before and after to tell
 * rebuilt chunks from untouched ones. Order matters throughout: each edit applies on top of the
 * ones before it, and baked edits come before the player's.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class DigTests
    {
        [Fact]
        public void DigDeepensTheGroundInTouchedChunksOnlyAndFillRaisesIt()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            var deformed = new List<LandscapeDeformOperation>();
            world.Deformed += deformed.Add;
            // A rebuilt chunk gets a new mesh object, so comparing references later separates the
            // chunks the dig reached from the rest.
            var before = world.GetComponentsInChildren<Chunk>().ToDictionary(c => c, c => c.GetComponent<MeshFilter>().sharedMesh);
            Assert.True(TestWorld.Down(-8f, -8f, out var surface));

            world.Dig(surface.point, 3f);

            Assert.True(TestWorld.Down(-8f, -8f, out var hole));
            // A 3 m sphere centred on the surface point should lower the ground by about its
            // radius, so more than 2 m leaves room for tolerance.
            Assert.True(hole.point.y < surface.point.y - 2f);
            Assert.Equal(LandscapeDeformType.Carve, deformed.Single().Type);
            Assert.Equal(surface.point, deformed[0].Center);
            Assert.Contains(before, p => p.Value == p.Key.GetComponent<MeshFilter>().sharedMesh);   // out of reach: kept
            Assert.NotSame(before[hole.collider.GetComponent<Chunk>()], hole.collider.GetComponent<MeshFilter>().sharedMesh);

            world.Fill(hole.point, 5f);
            Assert.True(TestWorld.Down(-8f, -8f, out var mound));
            // The fill is centred about 3 m below the old surface and reaches 5 m up, so its top
            // is about 2 m above the original ground.
            Assert.True(mound.point.y > surface.point.y + 1f);
            Assert.Equal(LandscapeDeformType.Fill, deformed[1].Type);

            // DigAlongRay digs where the ray hits; a negative radius means the default.
            Assert.True(world.DigAlongRay(new Ray(new Vector3(8f, 100f, 8f), Vector3.down), 200f, -1f, ~0, out var hit));
            Assert.Equal(hit.point, deformed[2].Center);
            Assert.Equal(world.DefaultRadius, deformed[2].Radius);
            // The dig, the fill and the ray dig are all kept in the deformer, in that order.
            Assert.Equal(3, world.Deformer.Operations.Count);
        }

        [Fact]
        public void StrengthIsTheShareOfTheChangeOneEditMakes()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            // The two probe columns are 16 m apart, far beyond the 3 m radius, so the first carve
            // cannot change the second column's depth.
            float Depth(float x, float strength)
            {
                TestWorld.Down(x, 5f, out var surface);
                // Only the strength argument differs between the two calls, so any difference in
                // depth comes from strength alone.
                world.ApplyOperation(LandscapeDeformOperation.Carve(surface.point, 3f, strength, 0.01f, 0f, 1f));
                TestWorld.Down(x, 5f, out var hole);
                return surface.point.y - hole.point.y;
            }

            // At full strength a 3 m sphere centred on the surface carves about 3 m down.
            Assert.InRange(Depth(-8f, 1f), 2.8f, 3.2f);
            Assert.InRange(Depth(8f, 0.5f), 1.3f, 1.7f);   // halfway to the full carve: half as deep
        }

        [Fact]
        public void BakedEditsComeBeforeThePlayersEditsAndAChainOfSpheresIsOneTunnel()
        {
            var world = TestWorld.Create();
            TestWorld.Play();
            var chain = new List<LandscapeDeformOperation>();
            // The loop places 17 centres, 1.5 m apart, from -12 to 12. With a 2.5 m radius each
            // sphere overlaps its neighbours, so together they leave no wall between them.
            for (float x = -12f; x <= 12f; x += 1.5f)
                chain.Add(LandscapeDeformOperation.Carve(new Vector3(x, -6f, 0.3f), 2.5f, 1f, 0.5f, 0.3f, 2f));

            world.Deformer.SetBakedOperations(chain, true);

            // From inside the tunnel the walls face the ray: the far end, the roof.
            Assert.True(Physics.Raycast(new Vector3(-11f, -6f, 0.3f), Vector3.right, out var end, 40f));
            // The last centre is at x = 12 with a 2.5 m radius, so the far wall is near 14.5.
            Assert.InRange(end.point.x, 13.5f, 15.5f);
            Assert.True(Physics.Raycast(new Vector3(0.7f, -6f, 0.3f), Vector3.up, out var roof, 40f));
            // The tunnel's axis is at y = -6, so with a 2.5 m radius the roof is near -3.5.
            Assert.InRange(roof.point.y, -4.2f, -2.8f);

            // The player's Fill applies after the baked Carve, so it plugs the tunnel.
            world.Fill(new Vector3(0.7f, -6f, 0.3f), 4f);
            Assert.True(Physics.Raycast(new Vector3(-11f, -6f, 0.3f), Vector3.right, out var plug, 40f));
            // The 4 m fill at x = 0.7 has its near face at about -3.3, so a ray from the tunnel's
            // west end stops there.
            Assert.InRange(plug.point.x, -4f, -2f);
        }
    }
}
