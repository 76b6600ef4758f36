using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Builds the cave network graph (tunnels, junctions, dead ends, shafts and chamber nodes under the
    /// landscape's surface) and bakes its tunnels into the landscape as carve operations. The Chambers
    /// module on the same object, if any, turns the chamber nodes into shaped rooms.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CaveNetworkModule : MonoBehaviour
    {
        [Tooltip("Random fingerprint for the network layout.\nAny value = the same caves every time.\n0 = a fresh network on every Generate.")]
        public int seed = 7331;

        [Tooltip("How much of the world's extent the network fills (0..1). Higher = tunnels reach into more of the rock.")]
        [Range(0.05f, 1f)] public float coverage = 0.5f;

        [Tooltip("How many extra loops join neighbouring tunnels (0..1). Higher = more ways round, fewer single routes.")]
        [Range(0f, 1f)] public float density = 0.3f;

        [Tooltip("How often a new branch splits off the network (0..1). Higher = more junctions, shorter tunnels.")]
        [Range(0f, 1f)] public float junctions = 0.35f;

        [Tooltip("Fraction of branches that stop in a dead end instead of running on into the network (0..1).")]
        [Range(0f, 1f)] public float deadEndChance = 0.3f;

        [Tooltip("How far below the surface the network may go, in metres (it never goes under the world's floor).")]
        [Min(1f)] public float depth = 24f;

        [Tooltip("How much the levels are joined by vertical shafts (0..1). 0 = no shafts; levels are then joined by sloping tunnels only.")]
        [Range(0f, 1f)] public float verticality = 0.3f;

        [Tooltip("How much the tunnels wind (0..1). 0 = straight runs along the grid; 1 = turning at almost every step.")]
        [Range(0f, 1f)] public float routeComplexity = 0.4f;

        [Tooltip("Radius of the tunnels in metres (x = min, y = max). Keep the min above 1.2 so a player fits through.")]
        public Vector2 tunnelRadius = new Vector2(1.6f, 2.4f);

        [Tooltip("Chance that a node becomes a chamber (0..1): 0.25 makes roughly one node in four a chamber.")]
        [Range(0f, 1f)] public float chamberChance = 0.2f;

        [Tooltip("Radius of the chambers in metres (x = min, y = max).")]
        public Vector2 chamberRadius = new Vector2(3.5f, 5f);

        [Tooltip("How much the carved walls wobble, in metres. 0 = smooth bores; ~0.5 = natural rock.")]
        [Min(0f)] public float wallNoise = 0.4f;

        [Tooltip("Hard cap on the number of nodes, so big worlds stay cheap to carve.")]
        [Min(1)] public int maxNodes = 40;

        [Tooltip("Cross-sections the tunnels pick from (one per tunnel). Empty = round tunnels.")]
        public List<TunnelProfile> profiles = new List<TunnelProfile>();

        [Tooltip("Cross-section of the vertical shafts. Empty = round.")]
        public TunnelProfile shaftProfile;

        [Tooltip("Carve a plain sphere at every chamber node. Ignored when a Chambers module is present: it carves the rooms with their shapes.")]
        public bool carveChambers = true;

        [SerializeField, HideInInspector] private CaveNetworkGraph network = new CaveNetworkGraph();
        [SerializeField, HideInInspector] private List<LandscapeDeformOperation> bakedNetwork = new List<LandscapeDeformOperation>();

        /// <summary>The network built by the last <see cref="GenerateNetwork"/>.</summary>
        public CaveNetworkGraph Network => network;

        /// <summary>The carve ops of the network's tunnels, in application order.</summary>
        public IReadOnlyList<LandscapeDeformOperation> BakedNetwork => bakedNetwork;

        /// <summary>
        /// Build a network under the landscape's surface, bake its carving (and the Chambers module's rooms)
        /// and rebuild the landscape with it.
        /// </summary>
        public void GenerateNetwork()
        {
            var landscape = GetComponent<ProceduralWorldGenerator>();
            if (landscape == null || !LandscapeScatter.TryGetMapRect(landscape.MeshGenerator, transform.position, 0f,
                    out Vector2 minXZ, out Vector2 maxXZ, out float topY, out float height))
            {
                Debug.LogError("CaveNetworkModule: needs a Procedural World Generator with a sized mesh generator.", this);
                return;
            }

            var chambers = GetComponent<ChambersModule>();
            var surface = GetComponent<DensityGenerator>();
            // The Chambers module carves the chamber nodes with their room shapes instead.
            bool plainChambers = carveChambers && chambers == null;
            // Walls as thick as the widest round tunnel's (or plain chamber sphere's) carving reaches (soft rim
            // and wall noise included), plus a metre, stay between the network and the world's sides and floor,
            // so the carving never breaks out of the mesh (the Chambers module keeps its rooms a metre off them
            // too); under the surface the roof is as thick as the widest carve plus a metre, so chambers keep theirs too
            // (a Dome's vault and a Cavern's lumps rise 1.15 radii above their node, with the wall noise on top).
            float widest = plainChambers ? Mathf.Max(tunnelRadius.y, chamberRadius.y) : tunnelRadius.y;
            float wall = TunnelProfile.CarveSphere(default, widest, wallNoise).Reach + 1f;
            var p = new CaveNetworkParams
            {
                minXZ = minXZ + Vector2.one * wall,
                maxXZ = maxXZ - Vector2.one * wall,
                floorY = topY - height + wall,
                fallbackTopY = topY,
                topMargin = Mathf.Max(tunnelRadius.y, chamberRadius.y * 1.15f) + wallNoise + 1f,
                surfaceY = surface != null ? surface.SurfaceHeight : null,
                coverage = coverage,
                density = density,
                junctions = junctions,
                deadEndChance = deadEndChance,
                depth = depth,
                verticality = verticality,
                routeComplexity = routeComplexity,
                tunnelRadius = tunnelRadius,
                chamberChance = chamberChance,
                chamberRadius = chamberRadius,
                wallNoise = wallNoise,
                maxNodes = maxNodes,
                profiles = ModuleUtility.EffectiveProfiles(profiles, TunnelProfile.Fallback),
                shaftProfile = shaftProfile != null ? shaftProfile : TunnelProfile.Fallback(),
                carveChambers = plainChambers,
            };

            // One generator for graph, bake and rooms, so one seed repeats all of them.
            var rng = new System.Random(ModuleUtility.ResolveSeed(seed));
            network = CaveNetworkBuilder.Build(p, rng);
            bakedNetwork = CaveNetworkBuilder.Bake(network, p, rng);
            if (chambers != null)
                chambers.Rebuild(network, wallNoise, rng, new Vector3(minXZ.x, topY - height, minXZ.y), maxXZ);

            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();
        }

        void Awake()
        {
            // In play mode, re-apply the baked edits (network, chambers) to the deformer before the
            // landscape builds its terrain on Start.
            if (Application.isPlaying)
                LandscapeBakedEdits.ApplyToDeformer(GetComponent<ProceduralWorldGenerator>(), false);
        }
    }
}
