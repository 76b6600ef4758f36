using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Probe-and-collect growth of stalactites, stalagmites and pillars as Fill operations.</summary>
    public static class SpeleothemField
    {
        public struct Settings
        {
            public float density;
            public int maxCount;
            public float probeStep;
            public float probeReach;
            public float minSpacing;
            public float roughness;
            public int mask;
        }

        public static List<LandscapeDeformOperation> Generate(CaveNetworkGraph graph, IReadOnlyList<CaveRoom> rooms, BiomeModule biomes, in Settings settings, System.Random rng, RaycastHit[] buffer)
            => throw new NotImplementedException("issue 6");
    }
}
