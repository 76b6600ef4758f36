using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>One generated terrain chunk: marks the object so ray casts can tell terrain from props.</summary>
    public sealed class Chunk : MonoBehaviour
    {
        /// <summary>Grid coordinate of the chunk, kept so a baked volume can be bound again after loading.</summary>
        [HideInInspector] public Vector3Int coord;
    }
}
