using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    // ===================== ore =====================

    /// <summary>Ore type: the ordered kinds a deposit can spawn as.</summary>
    public enum OreType : byte
    {
        /// <summary>
        /// No explicit values: each kind's number follows this order, so inserting a member shifts
        /// every later one.
        /// </summary>
        Iron, Copper, Gold, Coal,
        Crystal, GlowingMineral, LavaCrystal, Ice, AlienMineral,
        RareNode
    }

    public enum OreRenderMode : byte
    {
        MarchingCubes = 0,   // shader-coloured marching-cubes blobs (no mesh authoring needed)
        Prefab        = 1,   // scatter authored prefabs
    }
    
    public enum OreKind : byte
    {
        MetalVein = 0,
        CrystalCluster = 1,
        Gem = 2,
        Mineral = 3,
    }

    /// <summary>A placed ore deposit: where it sits, which way it faces and what it holds.</summary>
    [Serializable]
    public struct OreDeposit
    {
        public Vector3 position;
        public Vector3 normal;
        public int profileIndex;
        public float scale;
        public int variant;
        public string tag;
        public int chunksLeft;
    }

    // ========================= props =========================

    [Flags]
    public enum PropSurface : byte { None = 0, Floor = 1, Ceiling = 2, Wall = 4 }

    [Serializable]
    public struct BiomePropPlacement
    {
        public GameObject prefab;
        public Vector3 position;
        public Quaternion rotation;
        public float scale;
    }

    /// <summary>One scatterable prop prefab in a biome. Weighted pick
    /// plus a uniform scale range (fills in 1..2.5 at spawn time if unset).</summary>
    [Serializable]
    public struct BiomePropPrefab
    {
        [Tooltip("The prop prefab to scatter. Its pivot should sit at the base that touches the rock.")]
        public GameObject prefab;
        /// <summary>
        /// Picks are proportional: weights 1 and 3 give a quarter and three quarters; a weight of 0
        /// is never picked while another prefab has weight (with every weight 0 the pick is even).
        /// </summary>
        [Tooltip("Relative chance of picking this prefab among the biome's props (higher = more common).")]
        [Min(0f)] public float weight;
        /// <summary>
        /// (0, 0) doubles as unset, so a zero scale can't be requested.
        /// </summary>
        [Tooltip("Uniform scale range applied to each placed instance (x = smallest, y = largest). " +
                 "If unset (0, 0), defaults to 1..2.5 at spawn time.")]
        public Vector2 scaleRange;
    }
}
