using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Probe-and-collect placement of ore deposits on the cave surfaces.</summary>
    public static class OreField
    {
        public struct Settings
        {
            public float density;
            public int maxDeposits;
            public float probeStep;
            public int raysPerProbe;
            public float probeReach;
            public int mask;
        }

        public static List<OreDeposit> Generate(CaveNetworkGraph graph, IReadOnlyList<CaveRoom> rooms, BiomeModule biomes, bool mix, OreProfile[] profiles, in Settings settings, System.Random rng, RaycastHit[] buffer)
            => throw new NotImplementedException("issue 7");
    }
}
