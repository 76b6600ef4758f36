using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>One generated terrain chunk: marks the object so ray casts can tell terrain from props.</summary>
    public sealed class Chunk : MonoBehaviour
    {
    }
}
