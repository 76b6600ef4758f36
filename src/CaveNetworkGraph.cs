using System;
using System.Collections.Generic;

namespace UltimateProceduralCaves
{
    /// <summary>The cave network: carved nodes joined by edges (indices into <see cref="nodes"/>).</summary>
    [Serializable]
    public sealed class CaveNetworkGraph
    {
        public List<CaveNetworkNode> nodes = new List<CaveNetworkNode>();
        public List<CaveNetworkEdge> edges = new List<CaveNetworkEdge>();

        public int NodeCount => nodes.Count;
        public int EdgeCount => edges.Count;
    }
}
