using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Gathers every feature module's snapshotted edits (<c>BakedNetwork</c> / <c>BakedChambers</c> /
    /// <c>BakedSpeleothems</c>) and hands them to the landscape's deformer as one consolidated set.
    /// </summary>
    public static class LandscapeBakedEdits
    {
        /// <summary>Appends the module snapshots present on <paramref name="landscapeRoot"/> to <paramref name="into"/>.</summary>
        public static void Collect(List<LandscapeDeformOperation> into, Component landscapeRoot)
        {
            // A null list or root is ignored silently, so callers get no operations rather than an
            // exception.
            if (into == null || landscapeRoot == null) return;
            var network = landscapeRoot.GetComponent<CaveNetworkModule>();
            // Order is network, then chambers, then speleothems; modules that are missing or have
            // no snapshot are skipped without leaving a gap.
            if (network != null && network.BakedNetwork != null) into.AddRange(network.BakedNetwork);
            var chambers = landscapeRoot.GetComponent<ChambersModule>();
            if (chambers != null && chambers.BakedChambers != null) into.AddRange(chambers.BakedChambers);
            var biome = landscapeRoot.GetComponent<BiomeModule>();
            if (biome != null && biome.BakedSpeleothems != null) into.AddRange(biome.BakedSpeleothems);
        }

        /// <summary>Collects the snapshots into the deformer for a consolidated bake (<paramref name="rebuild"/>
        /// is passed through to the deformer).</summary>
        public static void ApplyToDeformer(ProceduralWorldGenerator landscape, bool rebuild = false)
        {
            if (landscape == null || landscape.Deformer == null) return;
            // A fresh list each call, so the deformer receives only the current snapshots and
            // never entries from an earlier bake.
            var ops = new List<LandscapeDeformOperation>();
            Collect(ops, landscape);
            landscape.Deformer.SetBakedOperations(ops, rebuild);
        }
    }
}
