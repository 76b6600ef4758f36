using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Keeps the landscape's edits (baked by modules, then the player's) and rebuilds what they touch.</summary>
    public sealed class LandscapeDeformer : MonoBehaviour
    {
        public event Action Changed;

        public IReadOnlyList<LandscapeDeformOperation> Operations => throw new NotImplementedException("issue 4");

        public void AddOperation(LandscapeDeformOperation op) => throw new NotImplementedException("issue 4");
        public void LoadOperations(IReadOnlyList<LandscapeDeformOperation> ops) => throw new NotImplementedException("issue 4");
        public void ClearOperations() => throw new NotImplementedException("issue 4");
        public void ScheduleLoadedOperationsRebuild() => throw new NotImplementedException("issue 4");
        public void SetBakedOperations(IReadOnlyList<LandscapeDeformOperation> ops, bool rebuild) => throw new NotImplementedException("issue 4");
        public void Prewarm() => throw new NotImplementedException("issue 4");
    }
}
