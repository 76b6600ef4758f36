using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Builds one ore deposit's cluster mesh by marching cubes.</summary>
    public static class OreClusterMesh
    {
        public static Mesh Build(OreProfile profile, int seed) => throw new NotImplementedException("issue 7");
    }
}
