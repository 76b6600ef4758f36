/*
 * Describes one ore or mineral type as an inspector-edited asset: how it is identified, how its
 * deposit mesh is built (a Marching Cubes cluster or a prefab), and where it may spawn. Two
 * helpers answer placement questions from these fields. DepthFit scores a 0..1 depth against
 * depthRange through ModuleUtility.DepthBandFit, and FitsSurface picks the floor, ceiling or wall
 * flag from a surface normal. Fallback builds one shared in-memory profile with iron settings on
 * first use and returns that same instance afterwards.
 */
using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// One inspector-editable profile per ore / mineral type. An OreModule can pick from any
    /// number of these, each with its own visuals (Marching Cubes look or prefab), rarity,
    /// embed depth, surface rules (walls / floor / ceiling) and depth band, so a cave can mix
    /// crystals, metal nodules and gems along its surface — no code required.
    /// </summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Caves/Ore Profile",
                     fileName = "OreProfile")]
    public sealed class OreProfile : ScriptableObject
    {
        [Tooltip("Which resource this is. It only spawns in biomes whose 'Ore Types' list " +
                 "contains this type (e.g. Iron, Gold, Crystal). Add new values to the OreType enum for new resources.")]
        public OreType oreType = OreType.Iron;

        [Tooltip("Name shown in logs, pickers and harvest events (e.g. 'Iron Ore', 'Amethyst Cluster').")]
        public string resourceName = "Iron Ore";

        [Tooltip("Stable text identifier stored on each deposit so saved ore can be matched back to this profile and " +
                 "shown in logs/harvest events. Usually mirrors the Ore Type (e.g. 'Iron').")]
        public string tag = "Iron";

        [Tooltip("Drives the Marching Cubes shape:\nMetal Vein — an elongated mass of rounded, overlapping " +
                 "nuggets lying along the surface.\nCrystal Cluster / Gem / Mineral — a rocky spine studded " +
                 "with sharp crystal spikes.")]
        public OreKind kind = OreKind.MetalVein;

        [Tooltip("How the deposit is built:\nMarching Cubes — a solid, faceted crystal/nodule cluster " +
                 "(recommended, always looks solid).\nPrefab — spawn your own Prefab for every deposit.")]
        public OreRenderMode renderMode = OreRenderMode.MarchingCubes;

        [Tooltip("Material for the Marching Cubes cluster. Assign your own crystal/ore material here. " +
                 "Leave empty to auto-build an opaque URP material from the Look colours below.")]
        public Material material;

        // ---------- Visual recipe (Marching Cubes — solid, always renders) ----------
        [Tooltip("Voxel grid resolution of the cluster mesh. Higher = finer, sharper crystals but heavier " +
                 "to build. 20–28 is a good range.")]
        [Range(10, 48)] public int resolution = 24;

        /// <summary>
        /// Range only limits the inspector slider to 1..8; values set from script are not clamped
        /// by it.
        /// </summary>
        [Tooltip("How many distinct cluster meshes to pre-build per ore. Deposits pick one at random " +
                 "(plus a random spin) so the cave has variety without a unique mesh per deposit.")]
        [Range(1, 8)] public int variantCount = 5;

        [Tooltip("Main surface colour of the ore (used by the auto material when no Material is assigned).")]
        public Color baseColor = new Color(0.55f, 0.45f, 0.35f, 1f);

        /// <summary>
        /// ColorUsage(false, true) hides alpha in the colour picker and allows HDR values above 1.
        /// </summary>
        [Tooltip("Emission (glow) colour. Only used when Emission Intensity > 0 — great for crystals/minerals.")]
        [ColorUsage(false, true)]
        public Color emissionColor = Color.black;

        [Tooltip("How strongly the ore glows. 0 = dull rock/metal (no glow), higher = a bright crystal/mineral.")]
        [Min(0f)]
        public float emissionIntensity = 0f;

        [Tooltip("How metallic the surface looks (0 = mineral/stone, 1 = polished metal).")]
        [Range(0f, 1f)] public float metallic = 0.2f;

        [Tooltip("How smooth/shiny the surface looks (0 = matte, 1 = glassy).")]
        [Range(0f, 1f)] public float smoothness = 0.5f;

        [Tooltip("Metal Vein: number of nugget lumps. Crystal kinds: number of spikes (x = min, y = max). " +
                 "More = a fuller, longer cluster.")]
        public Vector2Int pieceCount = new Vector2Int(6, 10);

        [Tooltip("Length in metres (x = min, y = max).\nMetal Vein: the total length of the vein along the surface.\n" +
                 "Crystal kinds: the length of each spike.")]
        public Vector2 pieceLength = new Vector2(0.6f, 1.6f);

        [Tooltip("Radius in metres (x = min, y = max).\nMetal Vein: the size of the individual nugget lumps.\n" +
                 "Crystal kinds: the base radius of each spike.")]
        public Vector2 pieceThickness = new Vector2(0.14f, 0.32f);

        [Tooltip("Core girth (half thickness/height) in metres — how fat the deposit is across the surface. " +
                 "Larger = a chunkier deposit.")]
        [Min(0f)]
        public float spread = 0.55f;

        [Tooltip("Crystal kinds only: how wide the spikes fan out (0 = a tight upward bundle, 1 = a wide starburst). " +
                 "Ignored by Metal Vein.")]
        [Range(0f, 1f)] public float tiltJitter = 0.5f;

        [Tooltip("How far the deposit is sunk into the wall along the surface, in metres, so it looks embedded.")]
        [Min(0f)]
        public float embed = 0.12f;

        // ---------- Prefab ----------
        [Tooltip("Spawned for every deposit when Render Mode is Prefab. " +
                 "If it is empty the ore falls back to a Marching Cubes cluster so a deposit is never invisible.")]
        public GameObject prefabOverride;

        // ---------- Spawn rules ----------
        [Tooltip("Relative chance of this ore being chosen among the ones a biome allows (higher = more common).")]
        [Min(0f)]
        public float rarity = 1f;

        [Tooltip("How likely a valid spot actually becomes this ore once it is chosen (0..1). " +
                 "Lower = sparser even where allowed — use it to keep rare ores rare.")]
        [Range(0f, 1f)] public float abundance = 1f;

        [Tooltip("Preferred depth band, 0 = just below the surface, 1 = the deepest part of the volume " +
                 "(x = min, y = max). The ore is far more likely inside its band and fades out beyond it.")]
        public Vector2 depthRange = new Vector2(0f, 1f);

        /// <summary>
        /// Min clamps the inspector value to at least 0.25 m; like Range, it does not clamp
        /// assignments made from script.
        /// </summary>
        [Tooltip("Smallest gap between this ore and its neighbours, in metres, so clusters do not overlap.")]
        [Min(0.25f)]
        public float minSpacing = 3f;

        /// <summary>
        /// The three surface flags are read by FitsSurface; with all three off, no normal passes.
        /// </summary>
        [Tooltip("Allow this ore on the walls (near-vertical surfaces).")]
        public bool onWalls = true;

        [Tooltip("Allow this ore on the floor (upward-facing surfaces).")]
        public bool onFloor = true;

        [Tooltip("Allow this ore on the ceiling (downward-facing surfaces) — good for hanging crystals.")]
        public bool onCeiling = true;

        // ---------- helpers ----------

        /// <summary>How well a depth already on the 0..1 scale fits this ore's band.</summary>
        public float DepthFit(float depth01) => ModuleUtility.DepthBandFit(depth01, depthRange, 0.34f);

        /// <summary>Whether a surface pointing this way suits this ore (walls / floor / ceiling).</summary>
        public bool FitsSurface(Vector3 normal)
        {
            // Only the y component is tested, so for a unit normal, y above 0.5 means within 60
            // degrees of straight up. Example: (0, 0.7, 0.7) is floor, (0, -0.8, 0.6) is ceiling,
            // and (1, 0, 0) is a wall.
            float up = normal.y;
            // A y of exactly 0.5 or -0.5 fails both strict tests and counts as a wall.
            if (up > 0.5f) return onFloor;
            if (up < -0.5f) return onCeiling;
            // A normal that is not unit length shifts these bands: (0, 1, 3) has y = 1 and is
            // treated as floor, although it points mostly sideways.
            return onWalls;
        }

        /// <summary>
        /// Static, so one fallback instance is shared by every caller.
        /// </summary>
        static OreProfile _fallback;

        /// <summary>An in-memory iron-style profile, used when an ore list is empty or references nothing.</summary>
        public static OreProfile Fallback()
        {
            // Unity's overloaded null check treats a destroyed object as null, so a destroyed
            // fallback is rebuilt here instead of returned.
            if (_fallback != null) return _fallback;
            // CreateInstance runs the field initializers, so resolution, colours, spawn rules and
            // the rest take their declared defaults.
            _fallback = CreateInstance<OreProfile>();
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes and
            // assets, and stops Resources.UnloadUnusedAssets from freeing it.
            _fallback.hideFlags = HideFlags.HideAndDontSave;
            _fallback.name = "Iron (fallback)";
            // These values equal the field initializers, so the fallback differs from a freshly
            // created profile only in its name and hide flags.
            _fallback.resourceName = "Iron Ore";
            _fallback.oreType = OreType.Iron;
            _fallback.tag = "Iron";
            _fallback.kind = OreKind.MetalVein;
            _fallback.renderMode = OreRenderMode.MarchingCubes;
            return _fallback;
        }
    }
}
