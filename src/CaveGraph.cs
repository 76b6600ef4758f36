using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>A node's role in the network (what role a carved node serves, not its shape).</summary>
    public enum CaveNodeType : byte { Tunnel, Junction, DeadEnd, Chamber }

    /// <summary>One carved node of a <see cref="CaveNetworkParams"/> network.</summary>
    [Serializable] public struct CaveNetworkNode
    {
        public Vector3 position;          // world-space position
        public int level;                 // depth/height rank of the node
        public float radius;              // carve radius around this node
        /// <summary>
        /// Tunnel is the first member, so a default-constructed node reads as a tunnel with zero
        /// radius at the origin.
        /// </summary>
        public CaveNodeType type;
    }

    /// <summary>One edge of a <see cref="CaveNetworkParams"/> network: which nodes to join, how wide to make the connection.</summary>
    [Serializable] public struct CaveNetworkEdge
    {
        /// <summary>
        /// Plain indices rather than references: they stay correct only while the node list keeps
        /// its order, so removing or reordering nodes means renumbering every edge.
        /// </summary>
        public int a, b;                  // indices into the network's node list
        public float radius;              // carve radius of the connection
        public bool vertical;             // a vertical shaft rather than a winding tunnel
    }

    /// <summary>
    /// Parameter block describing the extent, topology and appearance of a cave network to build.
    /// </summary>
    public struct CaveNetworkParams
    {
        // World extent to carve within (metres).
        public Vector2 minXZ, maxXZ;
        // Vertical limits of the network (metres).
        public float floorY, fallbackTopY, topMargin;
        // World-space terrain height function: surfaceY(x,z).
        public Func<float, float, float> surfaceY;
        // Overall fill/carve density and topology controls.
        public float coverage;            // fraction of the extent the network should fill
        public float density;             // branching/extra-loop density
        public float junctions;           // junction (branch point) density
        public float deadEndChance;       // fraction of branches that dead-end
        public float depth;               // how far the network may go below the surface
        public float verticality;         // how much vertical (shaft) connection is wanted
        public float routeComplexity;     // extra length/turning allowed in the network
        // Tunnel appearance.
        public Vector2 tunnelRadius;      // min/max horizontal-tunnel carve radius
        /// <summary>
        /// A per-node chance, so 0.25 makes roughly one node in four a chamber.
        /// </summary>
        public float chamberChance;       // per-node chance of being a chamber instead of a plain junction
        public Vector2 chamberRadius;     // min/max chamber carve radius
        public float wallNoise;           // surface roughness amplitude around carved cavities
        /// <summary>
        /// Every field of this block starts at zero, false or null, so a fresh instance has no node
        /// budget, no profiles and no surfaceY to call until filled in.
        /// </summary>
        public int maxNodes;              // hard cap on nodes generated
        public TunnelProfile[] profiles;  // horizontal tunnel profiles to choose from
        public TunnelProfile shaftProfile; // vertical shaft profile
        public bool carveChambers;
    }

    /// <summary>
    /// A chamber's overall form: compact Dome/Cavern rooms, long Hall, Pit (long vertical drop),
    /// or a long linear Fissure crack.
    /// </summary>
    public enum ChamberShape : byte { Dome, Hall, Cavern, Pit, Fissure }

    /// <summary>A biome cave chamber's role/character.</summary>
    public enum ChamberCategory : byte { General, Arena, Hall, Grotto, ResourceRoom, StartZone, LavaChamber, CrystalGrotto }

    /// <summary>The cross-section shape of a carved tunnel.</summary>
    public enum TunnelCrossSection : byte { Round, Ellipse, Mine, Keyhole, Organic }
}
