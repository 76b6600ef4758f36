using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Builds the cave network graph and bakes its tunnels into the landscape.</summary>
    [DisallowMultipleComponent]
    public sealed class CaveNetworkModule : MonoBehaviour
    {
        public CaveNetworkGraph Network => throw new NotImplementedException("issue 5");
        public IReadOnlyList<LandscapeDeformOperation> BakedNetwork => throw new NotImplementedException("issue 5");

        public void GenerateNetwork() => throw new NotImplementedException("issue 5");
    }
}
