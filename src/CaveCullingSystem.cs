using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Hides terrain chunks and ore the player's camera cannot see.</summary>
    [DisallowMultipleComponent]
    public sealed class CaveCullingSystem : MonoBehaviour
    {
        public float viewDistance = 120f;
        public bool cullOutsideView = true;
        public float updateInterval = 0.05f;
    }
}
