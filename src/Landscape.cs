using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>How the landscape surface is coloured.</summary>
    public enum LandscapeColoringMode
    {
        /// <summary>
        /// Values are set explicitly because Unity stores enums as numbers; keep them fixed when
        /// adding modes.
        /// </summary>
        HeightGradient = 0,
        TextureLayers = 1,
    }

    /// <summary>The kind of edit a landscape deformation applies.</summary>
    public enum LandscapeDeformType
    {
        Carve = 0,
        Fill = 1,
        Flatten = 2,
    }

    /// <summary>The footprint shape used when flattening the landscape.</summary>
    public enum LandscapeFlattenShape
    {
        Box = 0,
        RoundedBox = 1,
        Capsule = 2,
    }
}
