using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Rooms at the network's chamber nodes, carved with their shape.</summary>
    [DisallowMultipleComponent]
    public sealed class ChambersModule : MonoBehaviour
    {
        public IReadOnlyList<CaveRoom> Rooms => throw new NotImplementedException("issue 5");
        public IReadOnlyList<LandscapeDeformOperation> BakedChambers => throw new NotImplementedException("issue 5");
    }
}
