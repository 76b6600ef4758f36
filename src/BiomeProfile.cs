using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// This menu path is where the asset appears under Create in the editor.
    /// </summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Caves/Biome Profile", fileName = "BiomeProfile")]
    public sealed class BiomeProfile : ScriptableObject
    {
        [Tooltip("The cave type. Content modules can branch on this for special behaviour.")]
        public BiomeKind kind = BiomeKind.Rock;                           // Broad cave type, used by content modules for special behaviour.

        [Tooltip("How this biome paints the rock in its zone:\nLight — recolour the rock toward Rock Color (fast, no materials).\nMaterial — cover the rock with up to five triplanar material layers stacked by height.")]
        public BiomeRenderMode renderMode = BiomeRenderMode.Light;        // Light = recolour toward Rock Color; Material = use up to five texture layers.

        [Tooltip("How the layers are spread over the rock (Material mode):\nHeight — stack them by world height, layer 0 at the bottom (the classic look).\nPatches — scatter them as organic random blobs (areolas), ignoring height.\nStripes — lay them as random-width bands, ignoring height.\nIn every mode each layer's Height Share still sets how much of the surface it claims.")]
        public BiomeLayerPattern layerPattern = BiomeLayerPattern.Height; // How the layers are spread: by height, as random patches, or as stripes.

        /// <summary>Number of material layers a biome may use (the shader's layer array size).</summary>
        public const int MaxTextureLayers = 5;

        /// <summary>
        /// Shared lazily created fallback. It is a static field, so it lives until the domain
        /// reloads and is reused by every caller.
        /// </summary>
        private static BiomeProfile _fallback;

        /// <summary>True when this biome may spawn the given ore type (Ore Types list contains it).</summary>
        public bool AllowsOre(OreType type)
        {
            // A null ore list allows no ores at all.
            return oreTypes != null && oreTypes.Contains(type);
        }

        /// <summary>True when this biome has at least one enabled prop group with a usable prefab.</summary>
        public bool SpawnsProps()
        {
            if (propGroups == null)
                return false;

            for (int i = 0; i < propGroups.Length; i++)
            {
                if (propGroups[i].IsUsable)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Number of material layers in use: the first <see cref="MaxTextureLayers"/> of
        /// <see cref="materialLayers"/>, in stacking order from lowest to highest.
        /// </summary>
        public int ActiveLayerCount
        {
            get
            {
                // Layers beyond MaxTextureLayers are ignored. A null array gives 0, which also
                // makes UsesTextures false.
                return materialLayers != null ? Mathf.Min(materialLayers.Length, MaxTextureLayers) : 0;
            }
        }

        /// <summary>True when this biome carries material layers to paint — available, but the module decides whether to apply the material.</summary>
        public bool UsesTextures => renderMode == BiomeRenderMode.Material && ActiveLayerCount > 0;

        /// <summary>True when this biome is meant to claim rooms of the given category.</summary>
        public bool Claims(ChamberCategory category)
        {
            // A null category list claims nothing.
            if (claimsRoomCategories == null)
                return false;

            for (int i = 0; i < claimsRoomCategories.Length; i++)
            {
                if (claimsRoomCategories[i] == category)
                    return true;
            }

            return false;
        }

        /// <summary>How well a 0..1 depth fits this biome's preferred depth band: 1 inside, falling off outside.</summary>
        public float DepthFit(float depth01)
        {
            // ModuleUtility decides the falloff outside depthRange using the fixed width argument
            // passed here. Inside the band the fit is 1.
            return ModuleUtility.DepthBandFit(depth01, depthRange, 0.34f);
        }

        /// <summary>A neutral rock profile used when no profiles are assigned or a zone has no matching profile.</summary>
        public static BiomeProfile Fallback()
        {
            // Reuses the cached instance so repeated calls return the same object.
            if (_fallback != null)
                return _fallback;

            _fallback = CreateInstance<BiomeProfile>();
            // HideAndDontSave keeps the runtime-made instance out of the hierarchy, out of saved
            // assets, and safe from unused-asset unloading.
            _fallback.hideFlags = HideFlags.HideAndDontSave;
            _fallback.name = "Rock (fallback)";
            _fallback.biomeName = "Rock (fallback)";
            return _fallback;
        }

        [Tooltip("Name shown in logs and pickers (e.g. 'Crystal Caverns', 'Lava Depths').")]
        public string biomeName = "Rock";                                 // Name shown in logs and pickers.

        [Tooltip("The rock colour this biome tints the terrain with (Light mode).")]
        public Color rockColor = new Color(0.45f, 0.43f, 0.40f);           // Main rock colour.

        [Tooltip("Secondary colour for accents — crystals, glow, props, light tint, etc. (used by later modules).")]
        public Color accentColor = new Color(0.60f, 0.70f, 0.90f);        // Secondary accent colour (future modules).

        [Range(0f, 1f)]
        [Tooltip("How strongly the rock is recoloured toward Rock Color (0 = keep the base height ramp, 1 = fully this biome's colour). Light mode only.")]
        public float tintStrength = 0.7f;                                 // How strongly rockColor replaces the base vertex colors, 0..1.

        /// <summary>
        /// The default is one white layer claiming the whole height share, so Material mode has
        /// something to paint out of the box.
        /// </summary>
        [Tooltip("Up to five material layers, stacked from the lowest (index 0) to the highest by world height. Only used when Render Mode is Material.")]
        public BiomeMaterialLayer[] materialLayers =                      // Up to MaxTextureLayers layers, stacked lowest → highest by world height.
        {
            new BiomeMaterialLayer { tint = Color.white, heightShare = 100f },
        };

        /// <summary>
        /// The minimum of 0.001 keeps tiling divisions away from zero.
        /// </summary>
        [Min(0.001f)]
        [Tooltip("World size of the material pattern, in metres per tile (smaller = the texture repeats more often).")]
        public float triplanarScale = 0.25f;                              // World size of the texture pattern, metres per tile.

        [Range(0.001f, 0.5f)]
        [Tooltip("Softness of the transition between consecutive layers, 0 = a hard line, 0.5 = a wide fade.")]
        public float layerBlendWidth = 0.08f;                              // Soft step softness between consecutive layers.

        /// <summary>
        /// x is the minimum and y the maximum. Both are world metres, independent of
        /// triplanarScale.
        /// </summary>
        [Tooltip("Blob size range for the Patches pattern, in world metres (x = smallest, y = largest). The areolas vary randomly between these two sizes.")]
        public Vector2 patchSizeRange = new Vector2(2f, 8f);             // Patches pattern: blob size range, world metres (x = min, y = max).

        [Tooltip("Band width range for the Stripes pattern, in world metres (x = narrowest, y = widest). The stripes vary randomly between these two widths.")]
        public Vector2 stripeSizeRange = new Vector2(1.5f, 6f);         // Stripes pattern: band width range, world metres (x = min, y = max).

        [Tooltip("Colour of light sources placed in this biome (used by the Lighting module).")]
        public Color lightColor = new Color(1f, 0.95f, 0.85f);            // Light colour used by the Lighting module.

        [Min(0f)]
        [Tooltip("Default intensity for this biome's light sources (used by the Lighting module).")]
        public float lightIntensity = 1.2f;                               // Default intensity for this biome's lights (Lighting module).

        [Tooltip("Scene ambient light colour while the player is inside this biome (if the module applies ambience).")]
        public Color ambientColor = new Color(0.12f, 0.12f, 0.14f);       // Ambient colour applied while the player is in this biome.

        [Tooltip("Fog colour while inside this biome (if the module applies ambience).")]
        public Color fogColor = new Color(0.05f, 0.05f, 0.06f);           // Fog colour applied while inside the biome.

        [Min(0f)]
        [Tooltip("Fog thickness while inside this biome (exponential density). 0 = no fog.")]
        public float fogDensity = 0.01f;                                  // Fog thickness while inside the biome.

        /// <summary>
        /// A weight of 0 never wins a zone on its own; it is relative to the other profiles'
        /// weights.
        /// </summary>
        [Min(0f)]
        [Tooltip("Relative chance of this biome being chosen for a zone (higher = more common).")]
        public float weight = 1f;                                         // Relative chance of being chosen for a zone (higher = more common).

        /// <summary>
        /// Depth 0 is just below the surface and 1 is the deepest part. DepthFit returns 1 anywhere
        /// inside x..y.
        /// </summary>
        [Tooltip("Preferred depth band, 0 = just below the surface, 1 = the deepest part of the volume (x = min, y = max). A biome is far more likely to be chosen for zones inside its band — e.g. keep Lava/Abyss deep and Mushroom/Lake shallow.")]
        public Vector2 depthRange = new Vector2(0f, 1f);                 // 0..1 depth band; far more likely inside it.

        /// <summary>
        /// Array.Empty avoids null, though Claims also tolerates null.
        /// </summary>
        [Tooltip("Room categories this biome claims outright. Any room with one of these categories becomes a pocket of this biome regardless of its zone — e.g. a Lava biome claims Lava Chamber rooms.")]
        public ChamberCategory[] claimsRoomCategories = Array.Empty<ChamberCategory>();

        [Tooltip("Ore types that may spawn here (Ore module). An ore only grows in this biome if its Ore Type is in this list — e.g. add Iron and Copper for a mining biome, Crystal for a crystal cave.")]
        public List<OreType> oreTypes = new List<OreType>();             // Ore types that may spawn here; empty = none. See AllowsOre.

        /// <summary>
        /// PropField treats a value of 0 or below as 1, so 0 here does not switch props off. To
        /// stop props, disable the groups or clear their frequency.
        /// </summary>
        [Range(0f, 1f)]
        [Tooltip("Relative density of decorative props in this biome, 0..1. Multiplies the Props' own Frequency when the Biome Module scatters them.")]
        public float propDensity = 0.5f;                                  // Prop scatter base frequency multiplier, 0..1.

        [Tooltip("Groups of decorative props this biome scatters onto the cave surface (Biome Module). Each group (e.g. 'Mushrooms', 'Crystals') has its own prefabs, count, density, spacing and target surfaces, so different prop families are placed independently.")]
        public PropGroup[] propGroups = Array.Empty<PropGroup>();        // Decorative prop groups; each one scatters independently. See PropGroup.IsUsable.

        [Range(0f, 1f)]
        [Tooltip("General density multiplier for scattered objects in this biome (0..1).")]
        public float objectDensity = 0.5f;                                // Scatter density multiplier, 0..1.

        [Tooltip("Stalactites hanging from the ceiling in this biome — toggle them on and set their frequency and size range.")]
        public SpeleothemSettings stalactites = new SpeleothemSettings    // Ceiling stalactites: chance and size range.
        {
            enabled = false,
            frequency = 0.25f,
            heightRange = new Vector2(0.5f, 2.5f),
            radiusRange = new Vector2(0.08f, 0.35f)
        };

        [Tooltip("Stalagmites rising from the floor in this biome — toggle them on and set their frequency and size range.")]
        public SpeleothemSettings stalagmites = new SpeleothemSettings   // Floor stalagmites: chance and size range.
        {
            enabled = false,
            frequency = 0.25f,
            heightRange = new Vector2(0.5f, 2f),
            radiusRange = new Vector2(0.12f, 0.5f)
        };
    }
}
