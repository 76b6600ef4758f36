using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>A chamber carved at one of the network's chamber nodes.</summary>
    [Serializable]
    public struct CaveRoom
    {
        public Vector3 center;
        public float radius;
        public ChamberShape shape;
        public ChamberCategory category;
        public int node;                  // index of the chamber node in the network

        public float Radius => radius;
    }
}
