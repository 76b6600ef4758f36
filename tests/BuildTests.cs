/*
 * Checks that adding ProceduralWorldGenerator to a new GameObject in a fresh scene also adds and
 * wires the mesh generator, deformer, a NoiseDensityGenerator and a color ramp.
 */
using UnityEditor;
using UnityEngine;
using Xunit;

namespace UltimateProceduralCaves.Tests
{
    public class BuildTests
    {
        [Fact]
        public void AddingTheGeneratorBringsTheEngineComponentsWired()
        {
            EditorApplication.NewScene();
            var world = new GameObject("World").AddComponent<ProceduralWorldGenerator>();

            Assert.NotNull(world.GetComponent<MarchingCubesMeshGenerator>());
            Assert.NotNull(world.GetComponent<LandscapeDeformer>());
            var density = world.GetComponent<DensityGenerator>();
            Assert.IsType<NoiseDensityGenerator>(density);
            // The mesh generator's serialized densityGenerator field must reference that same
            // component.
            Assert.Same(density, new SerializedObject(world.MeshGenerator).FindProperty("densityGenerator").objectReferenceValue);
            Assert.NotNull(world.GetComponent<LandscapeColorRamp>());
        }
    }
}
