namespace UltimateProceduralCaves
{
    /// <summary>How a biome layer picks which palette rule claims a sampled vertex.</summary>
    public enum BiomeLayerPattern : byte
    {
        /// <summary>Layers band by depth only.</summary>
        Height = 0,
        /// <summary>Low-frequency noise patches break up layer depth bands.</summary>
        Patches = 1,
        /// <summary>3D ribbon noise cuts striations across the rock.</summary>
        Stripes = 2,
    }

    /// <summary>
    /// Values fit in one byte; keep member order, as the implicit values follow it.
    /// </summary>
    public enum BiomeKind : byte
    {
        Rock,
        Crystal,
        Lava,
        Ice,
        Mushroom,
        Mining,
        Alien,
        Ruins,
        UndergroundLake,
        DeepAbyss,
    }
}
