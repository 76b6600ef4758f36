using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>The cross-section a tunnel is carved with.</summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Caves/Tunnel Profile", fileName = "TunnelProfile")]
    public sealed class TunnelProfile : ScriptableObject
    {
        [Tooltip("Shape of the tunnel's cross-section.")]
        public TunnelCrossSection crossSection = TunnelCrossSection.Round;
    }
}
