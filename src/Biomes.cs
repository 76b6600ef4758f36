using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// A biome's render mode. <see cref="Light"/> is the plain colour pass; <see cref="Material"/> additionally
    /// layers terrain materials projected triplanar onto the rock.
    /// </summary>
    public enum BiomeRenderMode : byte { Light, Material }

    /// <summary>One material band, bottom of the zone up the height range. The material's albedo map is projected
    /// TRIPLANAR onto the rock (so no UVs needed).</summary>
    [Serializable] public struct BiomeMaterialLayer
    {
        [Tooltip("Material for this layer. Its albedo map (_BaseMap) and base colour (_BaseColor) are read and projected "
             + "triplanar onto the rock. Leave empty for a flat tint.")]
        public Material material;
        [Tooltip("Colour multiplied over the material's albedo (white = the material as-is).")]
        public Color tint;
        /// <summary>
        /// Shares are compared only with each other, so layers of 1 and 3 split the zone a quarter
        /// and three quarters, exactly as 25 and 75 would.
        /// </summary>
        [Tooltip("This layer's share of the biome's height range (relative to the other layers, auto-normalised). Higher = "
             + "the layer covers a taller slice of the zone.")]
        [Range(0f, 100f)] public float heightShare;
    }

    /// <summary>Cave-speleothem placement settings for a biome: stalactites (ceiling stone),
    /// stalagmites (floor stone), and the vertical pillars where they meet.</summary>
    [Serializable] public struct SpeleothemSettings
    {
        [Tooltip("Spawn these formations in this biome.")] public bool enabled;
        /// <summary>
        /// [Range] only clamps the inspector slider; a value set from code is not clamped here.
        /// </summary>
        [Tooltip("How often the formations appear (0 = never, 1 = as dense as the surface allows).")]
        [Range(0f, 1f)] public float frequency;
        /// <summary>
        /// x is the low end and y the high end; nothing in this struct keeps them in that order.
        /// </summary>
        [Tooltip("Length range along the growth axis, in metres (x = shortest, y = tallest).")] public Vector2 heightRange;
        [Tooltip("Base radius range, in metres (x = thinnest, y = thickest).")] public Vector2 radiusRange;
    }

    /// <summary>
    /// A biome zone placed in the world: a seed point plus the profile it places.
    /// </summary>
    [Serializable] public struct BiomeZone
    {
        public Vector3 seed;                        // seed in world space
        public BiomeProfile profile;                // the profile placed
    }
}
