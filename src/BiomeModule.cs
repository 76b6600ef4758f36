using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Adds distinct <b>biomes</b> (themed cave regions: stone / crystal / moss / ruins …) on top of the
    /// Cave Network. <see cref="BiomeMap"/> partitions the tunnel network / rooms into zones, and each
    /// zone's rock is tinted or textured per biome in the Marching-Cubes shader, so every region reads as
    /// its own kind of rock. Each biome can also grow stalactites / stalagmites and scatter props. At
    /// runtime the main camera's fog / ambient light can blend to the local biome (opt-in).
    ///
    /// Needs Cave Network + Procedural World Generator; the Chambers module's rooms are used when present.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CaveNetworkModule))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Caves/[VELDATIX] Biome Module")]
    public sealed class BiomeModule : MonoBehaviour
    {
        /// <summary>
        /// This sizes every per-zone shader array. Zone assignment is capped to it, and anything
        /// beyond it is dropped when the look is built.
        /// </summary>
        public const int MaxZones = 32;

        // Shader property ids (zone arrays + atlas params).
        static readonly int BiomeSeedsId = Shader.PropertyToID("_BiomeSeeds");
        static readonly int BiomeColorsId = Shader.PropertyToID("_BiomeColors");
        static readonly int BiomeCountId = Shader.PropertyToID("_BiomeCount");
        static readonly int BiomeBlendId = Shader.PropertyToID("_BiomeBlend");
        static readonly int BiomeTintStrengthId = Shader.PropertyToID("_BiomeTintStrength");
        static readonly int BiomeTexParamsId = Shader.PropertyToID("_BiomeTexParams");
        static readonly int BiomeLayerSlicesId = Shader.PropertyToID("_BiomeLayerSlices");

        // Texture-array mode (up to 5 material layers per zone).
        public const int MaxLayers = 5;
        static readonly int BiomeLayerThreshId = Shader.PropertyToID("_BiomeLayerThresh");
        static readonly int BiomeLayerPatternId = Shader.PropertyToID("_BiomeLayerPattern");
        static readonly int BiomeLayersId = Shader.PropertyToID("_BiomeLayers");
        static readonly int[] BiomeTintIds =
        {
            Shader.PropertyToID("_BiomeTint0"), Shader.PropertyToID("_BiomeTint1"),
            Shader.PropertyToID("_BiomeTint2"), Shader.PropertyToID("_BiomeTint3"),
            Shader.PropertyToID("_BiomeTint4"),
        };
        static readonly int BaseMapId = Shader.PropertyToID("_BaseMap");   // URP/Lit style
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");   // Built-in / Unlit tinted
        static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        static readonly int ColorId = Shader.PropertyToID("_Color");

        [Tooltip("Random fingerprint for the biome layout.\nAny value = the same biomes every time.\n0 = a fresh layout on every Generate.")]
        public int seed = 4273;

        [Tooltip("How many biome zones to spread across the cave. More = a more varied, patchwork world; fewer = a few big distinct regions. Claimed rooms add extra pockets on top of this.")]
        [Range(1, 24)] public int zoneCount = 12;

        [Tooltip("How strongly the rock is recoloured by biomes overall (multiplies each biome's own Tint Strength). 0 = keep the plain height ramp; 1 = full biome colour.")]
        [Range(0f, 1f)] public float tintStrength = 0.8f;

        [Tooltip("Softness of the colour transition between neighbouring biomes, in metres.")]
        [Min(0f)] public float borderBlend = 6f;

        [Tooltip("Resolution every biome layer's albedo is resized to when packed into the shared texture array (higher = sharper textures but more memory). Only matters for Material-mode biomes.")]
        [Range(64, 2048)] public int textureResolution = 512;

        [Tooltip("At runtime, blend the scene's fog and ambient light to the biome the main camera is in.")]
        public bool applyAmbience = true;

        [Tooltip("How fast the fog/ambient blends when moving between biomes (higher = snappier).")]
        [Min(0f)] public float ambienceBlendSpeed = 2f;

        [Tooltip("Grow stalactites (ceilings) and stalagmites (floors) into the terrain itself when biomes are generated. Each biome decides whether it has them and their size/frequency (on the Biome Profile); this is the global on/off. They are built through Marching Cubes as solid rock, so they are lit, collide and are diggable like the rest of the cave.")]
        public bool generateSpeleothems = true;

        [Tooltip("Random fingerprint for the speleothem layout.\nAny value = the same spikes every time.\n0 = a fresh layout on every Generate.")]
        public int speleothemSeed = 9090;

        [Tooltip("Global amount multiplier (0..1) applied on top of each biome's own stalactite/stalagmite frequency. Lower = sparser; 1 = fully honour the per-biome frequencies.")]
        [Range(0f, 1f)] public float speleothemDensity = 1f;

        [Tooltip("Hard cap on how many stalactites+stalagmites are grown, so huge caves stay cheap.")]
        [Min(1)] public int maxSpeleothems = 400;

        [Tooltip("Spacing of the probe points walked along each tunnel when looking for ceilings/floors, in metres. Lower = denser sampling (more candidates, slower to generate).")]
        [Min(0.5f)] public float speleothemProbeStep = 2.5f;

        [Tooltip("Smallest gap kept between two speleothems, in metres.")]
        [Min(0.25f)] public float speleothemSpacing = 1.5f;

        [Tooltip("How rough/irregular the spikes are (0 = smooth cones, ~0.3 = natural, knobbly rock).")]
        [Range(0f, 1f)] public float speleothemRoughness = 0.15f;

        [Tooltip("Scatter each biome's decorative prop prefabs (crystals, mushrooms, mine carts…) onto the cave surface when biomes are generated. Each biome decides its own prefabs, surfaces, density and spacing on its Biome Profile (Props); this is the global on/off.")]
        public bool generateProps = true;

        [Tooltip("Random fingerprint for the prop scatter.\nAny value = the same props every time.\n0 = a fresh scatter on every Generate.")]
        public int propSeed = 1717;

        [Tooltip("Global amount multiplier (0..1) applied on top of every biome's own prop frequency/density. Lower = sparser; 1 = fully honour the per-biome settings.")]
        [Range(0f, 1f)] public float propDensity = 1f;

        [Tooltip("Hard cap on how many props are scattered across the whole cave, so busy worlds stay cheap.")]
        [Min(1)] public int maxProps = 600;

        [Tooltip("Spacing of the probe points walked along each tunnel when looking for surfaces to place props on, in metres. Lower = denser sampling (more candidates, slower to generate).")]
        [Min(0.5f)] public float propProbeStep = 3f;

        [Tooltip("Which physics layers count as the terrain surface when probing. Leave as Nothing to use every layer (automatically filtered to the landscape chunks).")]
        public LayerMask terrainRaycastMask;

        [Tooltip("Biome Profile assets used to fill the cave. Auto-filled with the bundled set (Profiles/Biomes) — add, remove or tweak any of them, or make your own via Create ▸ BelnoDor ▸ Ultimate Procedural Caves ▸ Biome Profile.")]
        public List<BiomeProfile> biomeProfiles = new List<BiomeProfile>();

        [Tooltip("Print the zone count to the Console after generating.")]
        public bool verboseLogs;

        [Tooltip("Draw the biome zones (seed points coloured by biome) in the Scene view while selected.")]
        public bool drawDebugGizmos = true;

        [SerializeField, HideInInspector] private List<BiomeZone> zones = new List<BiomeZone>();
        [SerializeField, HideInInspector] private List<LandscapeDeformOperation> bakedSpeleothems = new List<LandscapeDeformOperation>();
        [SerializeField, HideInInspector] private List<BiomePropPlacement> propPlacements = new List<BiomePropPlacement>();

        const string PropHolderName = "Props (generated)";
        Transform _propHolder;
        // Prop prefab instances under the holder (not saved; rebuilt from the saved placements).
        readonly List<GameObject> _propInstances = new List<GameObject>();
        // Shared hit buffer for the speleothem / prop surface probes.
        readonly RaycastHit[] _rayBuffer = new RaycastHit[16];

        // Cached shader arrays (zone-aligned, padded to MaxZones) + cache validity + shared layer array.
        Vector4[] _seedArray;     // xyz = seed point, w = 1 when the zone uses texture layers, else 0
        Vector4[] _colorArray;    // colour-mode tint rgb + strength   (fallback for non-texture zones)
        Vector4[] _texParams;     // x = active layer count, y = triplanar tile, z = layer blend width, w = layer-4 slice
        Vector4[] _layerSlices;   // slice for layers 0..3 (x,y,z,w)
        Vector4[] _layerThresh;   // cumulative thresholds t0..t3 (fractions of the total layer height share)
        Vector4[] _layerPattern;  // x = pattern mode (0 heightmap,1 patches,2 stripes), y..z = size range
        Vector4[][] _layerTints;  // per-layer tint arrays, [layer][zone] = rgba
        Texture2DArray _layerArray;
        bool _lookBuilt;

        /// <summary>Biome zones assigned by the last Generate.</summary>
        public IReadOnlyList<BiomeZone> Zones => zones;

        /// <summary>Number of biome zones currently assigned.</summary>
        public int ZoneCount => zones == null ? 0 : zones.Count;

        /// <summary>The paired Cave Network module.</summary>
        public CaveNetworkModule NetworkModule => GetComponent<CaveNetworkModule>();
        /// <summary>The paired Chambers module, or null if absent.</summary>
        public ChambersModule Chambers => GetComponent<ChambersModule>();
        /// <summary>The paired Procedural World Generator (the deformer driving the cave shell).</summary>
        public ProceduralWorldGenerator Landscape => GetComponent<ProceduralWorldGenerator>();

        /// <summary>Speleothem fill ops baked by the last Generate, in application order (for the bake preview to pre-run).</summary>
        public IReadOnlyList<LandscapeDeformOperation> BakedSpeleothems => bakedSpeleothems;
        /// <summary>Number of speleothem ops currently baked.</summary>
        public int SpeleothemOpCount => bakedSpeleothems == null ? 0 : bakedSpeleothems.Count;

        /// <summary>Decorative prop placements from the last Generate, in deterministic order (inspectable / tests).</summary>
        public IReadOnlyList<BiomePropPlacement> PropPlacements => propPlacements;
        /// <summary>Number of props currently placed.</summary>
        public int PropCount => propPlacements == null ? 0 : propPlacements.Count;
        /// <summary>The child holder carrying the prop prefab instances, or null when none exist yet.</summary>
        public Transform PropRoot => _propHolder;

        /// <summary>
        /// Biome profile at a world point (also drives the runtime ambience). Null if there are no zones.
        /// </summary>
        public BiomeProfile GetBiomeAt(Vector3 worldPoint)
        {
            // This returns null when no zones are assigned.
            return BiomeMap.SampleProfile(zones, worldPoint);
        }

        /// <summary>Like <see cref="GetBiomeAt"/> but falls back to a default profile instead of null.</summary>
        public BiomeProfile GetBiomeAtOrDefault(Vector3 worldPoint)
        {
            return GetBiomeAt(worldPoint) ?? BiomeProfile.Fallback();
        }

        /// <summary>Try-get form of <see cref="GetBiomeAt"/>.</summary>
        public bool TryGetBiomeAt(Vector3 worldPoint, out BiomeProfile profile)
        {
            profile = GetBiomeAt(worldPoint);
            return profile != null;
        }

        /// <summary>
        /// Assign biomes to the current network, push the look to the material, then grow the speleothem
        /// (stalactite/stalagmite) fill into the terrain and scatter the props. Re-run with
        /// <see cref="seed"/> = 0 for a fresh layout. Generates the network first if absent.
        /// </summary>
        public void GenerateBiomes()
        {
            var net = NetworkModule;
            if (net == null)
            {
                Debug.LogError("BiomeModule: needs a Cave Network Module on the same object.", this);
                return;
            }
            // An empty network is generated on demand. It is checked again afterward because
            // generation can still yield no nodes.
            if (net.Network == null || net.Network.NodeCount == 0)
                net.GenerateNetwork();

            var graph = net.Network;
            if (graph == null || graph.NodeCount == 0)
            {
                Debug.LogWarning("BiomeModule: the network has no nodes to assign biomes to.", this);
                return;
            }

            // A seed of 0 resolves to a fresh value each run. Any other value repeats the same
            // layout.
            var rng = new System.Random(ModuleUtility.ResolveSeed(seed));
            var profiles = EffectiveProfiles();
            var chambers = Chambers != null ? Chambers.Rooms : null;

            // The zone list is replaced, then the look is rebuilt before pushing it. Speleothems
            // and props come after, because both read the new zones.
            zones = BiomeMap.Assign(graph, chambers, profiles, zoneCount, MaxZones, rng);
            RebuildLook();
            PushToMaterial();

            if (verboseLogs)
                Debug.Log($"BiomeModule: {zones.Count} biome zones.", this);

            // Grow the cave-ceiling/floor spikes that make each biome read as a real place.
            GenerateSpeleothems();

            // Then scatter the place-defining little details (crystals, mushrooms, mine carts…) onto them.
            GenerateProps();
        }

        /// <summary>Drop all biome zones, restore a plain look, remove grown speleothems and scattered props.</summary>
        public void ClearBiomes()
        {
            // The look is rebuilt with zero zones, so the shader gets a count of 0 and the plain
            // ramp.
            zones.Clear();
            RebuildLook();
            PushToMaterial();
            ClearSpeleothems();
            ClearProps();
        }

        /// <summary>
        /// Grow the speleothem (ceiling/floor stalactite+stalagmite) fill into the landscape deformer, or
        /// remove it again when disabled. Independent of <see cref="GenerateBiomes"/> so its settings can be
        /// re-grown without re-partitioning biomes. Rebuilds the paired Procedural World Generator.
        /// </summary>
        public void GenerateSpeleothems()
        {
            var landscape = Landscape;
            var net = NetworkModule;
            if (landscape == null || net == null)
                return;

            // With the feature off, or no biome growing spikes, any existing fill is removed
            // instead of keeping a stale one.
            if (!generateSpeleothems || !AnyBiomeGrowsSpeleothems())
            {
                if (SpeleothemOpCount > 0)
                    ClearSpeleothems();
                return;
            }

            var graph = net.Network;
            // The ops are only cleared after these checks, so a missing graph or zone list leaves
            // the previous fill untouched.
            if (graph == null || graph.NodeCount == 0 || zones == null || zones.Count == 0)
                return;

            // The list is emptied before the first rebuild. ApplyToDeformer then pushes a deformer
            // that holds no speleothems.
            bakedSpeleothems.Clear();

            // The terrain is rebuilt first from the baked edits, which were just cleared, so the
            // probes below hit bare rock rather than last run's spikes. SyncTransforms makes the
            // fresh colliders visible to the raycasts.
            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();
            Physics.SyncTransforms();

            var rng = new System.Random(ModuleUtility.ResolveSeed(speleothemSeed));
            var chambers = Chambers != null ? Chambers.Rooms : null;
            var settings = new SpeleothemField.Settings
            {
                density = speleothemDensity,
                maxCount = maxSpeleothems,
                probeStep = speleothemProbeStep,
                probeReach = 2.5f,
                minSpacing = speleothemSpacing,
                roughness = speleothemRoughness,
                mask = LandscapeScatter.ResolveMask(terrainRaycastMask),
            };

            var ops = SpeleothemField.Generate(graph, chambers, this, settings, rng, _rayBuffer);
            bakedSpeleothems.AddRange(ops);

            // The grown ops are applied and the landscape is rebuilt a second time, so the spikes
            // become real geometry.
            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();

            if (verboseLogs)
                Debug.Log($"BiomeModule: {bakedSpeleothems.Count} speleothem fill ops.", this);
        }

        /// <summary>Remove all grown speleothems and rebuild.</summary>
        public void ClearSpeleothems()
        {
            if (bakedSpeleothems == null || bakedSpeleothems.Count == 0)
                return;

            // The list is cleared before rebuilding, so ApplyToDeformer pushes an edit set with no
            // spikes. If there is no landscape, the list stays empty anyway.
            bakedSpeleothems.Clear();

            var landscape = Landscape;
            if (landscape == null)
                return;

            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();
        }

        /// <summary>
        /// Re-push the stored baked edits into the deformer and rebuild the landscape.
        /// </summary>
        public void ReapplySpeleothems()
        {
            var landscape = Landscape;
            if (landscape == null) return;
            LandscapeBakedEdits.ApplyToDeformer(landscape, false);
            landscape.GenerateLandscape();
        }

        /// <summary>
        /// This is true only if some non-null profile has stalactites or stalagmites that are
        /// enabled with a positive frequency.
        /// </summary>
        bool AnyBiomeGrowsSpeleothems()
        {
            if (biomeProfiles == null) return false;
            for (int i = 0; i < biomeProfiles.Count; i++)
            {
                var p = biomeProfiles[i];
                if (p == null) continue;
                // A feature that is enabled but has zero frequency counts as no growth.
                if ((p.stalactites.enabled && p.stalactites.frequency > 0f) ||
                    (p.stalagmites.enabled && p.stalagmites.frequency > 0f))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scatter each biome's decorative prop prefabs onto the cave surface, or remove them when
        /// disabled. Independent of <see cref="GenerateBiomes"/> so props can be re-scattered (new seed,
        /// new density…) without re-partitioning biomes or re-growing speleothems.
        /// </summary>
        public void GenerateProps()
        {
            var net = NetworkModule;
            var landscape = Landscape;
            if (net == null || landscape == null)
                return;

            if (!generateProps || !AnyBiomeSpawnsProps())
            {
                if (PropCount > 0)
                    ClearProps();
                return;
            }

            var graph = net.Network;
            if (graph == null || graph.NodeCount == 0 || zones == null || zones.Count == 0)
                return;

            // Make sure the landscape has geometry to raycast.
            var mc = landscape.MeshGenerator;
            // A terrain whose mesh already exists is not rebuilt, so existing speleothem geometry
            // is kept for the raycasts. SyncTransforms still runs, so just-moved colliders are
            // seen.
            if (mc == null || !mc.IsGenerated)
                landscape.GenerateLandscape();
            Physics.SyncTransforms();

            var rng = new System.Random(ModuleUtility.ResolveSeed(propSeed));
            var chambers = Chambers != null ? Chambers.Rooms : null;
            var settings = new PropField.Settings
            {
                density = propDensity,
                maxCount = maxProps,
                probeStep = propProbeStep,
                probeReach = 2.5f,
                mask = LandscapeScatter.ResolveMask(terrainRaycastMask),
            };

            // This replaces the saved placements wholesale. The instances are then rebuilt from it
            // so the scene matches the list.
            propPlacements = PropField.Generate(graph, chambers, this, settings, rng, _rayBuffer);
            RebuildPropInstances();

            if (verboseLogs)
                Debug.Log($"BiomeModule: {propPlacements.Count} props.", this);
        }

        /// <summary>Remove all scattered props.</summary>
        public void ClearProps()
        {
            if (propPlacements != null)
                propPlacements.Clear();
            RebuildPropInstances();
        }

        /// <summary>
        /// Rebuild the prop instances from <see cref="propPlacements"/> (one child holder, one
        /// instance per placement) — or tear them down when there are none. Called after (re)generating props and
        /// when the module is re-enabled (the holder is not saved, so it is gone after a reload).
        /// </summary>
        public void RebuildPropInstances()
        {
            // 1) Drop everything we own (our instance list, the holder and any stray holder child).
            DestroyPropHolder();
            SweepStrayPropHolders();

            if (propPlacements == null || propPlacements.Count == 0)
                return;

            // 2) One fresh holder under this module, one instance per placement.
            _propHolder = new GameObject(PropHolderName).transform;
            MarkTransient(_propHolder.gameObject);
            // worldPositionStays is false, so the holder sits at the module's origin. Instances
            // still get world-space placements via Instantiate.
            _propHolder.SetParent(transform, false);

            _propInstances.Clear();
            for (int i = 0; i < propPlacements.Count; i++)
            {
                var pl = propPlacements[i];
                // Placements whose prefab is gone are skipped, not instantiated.
                if (pl.prefab == null) continue;
                var instance = Instantiate(pl.prefab, pl.position, pl.rotation, _propHolder);
                // The placement scale multiplies the prefab's own scale, so authored proportions
                // are kept.
                instance.transform.localScale = pl.prefab.transform.localScale * pl.scale;
                MarkTransient(instance);
                _propInstances.Add(instance);
            }
        }

        bool AnyBiomeSpawnsProps()
        {
            if (biomeProfiles == null) return false;
            for (int i = 0; i < biomeProfiles.Count; i++)
            {
                var p = biomeProfiles[i];
                if (p != null && p.SpawnsProps()) return true;
            }
            return false;
        }

        void DestroyPropHolder()
        {
            _propInstances.Clear();
            if (_propHolder != null)
                DestroyImmediateSafe(_propHolder.gameObject);
            _propHolder = null;
        }

        // Remove any other child carrying the holder name (a stale holder left behind), so exactly one
        // prop holder exists after a rebuild.
        void SweepStrayPropHolders()
        {
            // This iterates backward because children are destroyed inside the loop.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i);
                // The current holder is skipped by reference, which protects it if this runs after
                // a new holder is created.
                if (child != null && child != _propHolder && child.name == PropHolderName)
                    DestroyImmediateSafe(child.gameObject);
            }
        }

        // Prop objects are rebuilt from the saved placements, so they are never saved themselves and
        // cannot be edited by hand.
        static void MarkTransient(GameObject go)
        {
            // DontSave flags keep the instances out of scenes and builds. Without them, reloads
            // would duplicate props on top of the rebuilt ones.
            go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
        }

        void Awake()
        {
            // In play mode, re-apply the baked edits (speleothem fill) to the deformer.
            if (Application.isPlaying)
                LandscapeBakedEdits.ApplyToDeformer(Landscape, false);
        }

        void OnEnable()
        {
            RebuildLook();
            PushToMaterial();
            // Re-show the scattered props after a domain reload / re-enable (their holder is not saved).
            if (propPlacements != null && propPlacements.Count > 0 && _propHolder == null)
                RebuildPropInstances();
        }

        void OnDisable()
        {
            // The texture array is released on disable. OnEnable rebuilds it through RebuildLook.
            ReleaseLayerArray();
            // Until then the terrain shows no zones, and so samples no released array.
            var landscape = Landscape;
            var mc = landscape != null ? landscape.MeshGenerator : null;
            var mat = mc != null ? mc.Material : null;
            if (mat != null && mat.HasProperty(BiomeCountId))
                mat.SetFloat(BiomeCountId, 0f);
        }

        void OnDestroy()
        {
            DestroyPropHolder();
        }

        void Update()
        {
            // The material is re-pushed every frame, including in edit mode because of
            // ExecuteAlways, so a recreated material regains the arrays.
            PushToMaterial();
            ApplyAmbience();
        }

        BiomeProfile[] EffectiveProfiles()
        {
            return ModuleUtility.EffectiveProfiles(biomeProfiles, BiomeProfile.Fallback);
        }

        // ----------------------------------------------------------------- shader look

        void RebuildLook()
        {
            EnsureArrays();

            // Slice 0 is reserved for "no texture" (packed as plain white).
            var slices = new List<Texture2D>(1 + MaxZones * MaxLayers) { null };
            var sliceOf = new Dictionary<Texture2D, int>();
            // Zones beyond MaxZones are ignored, because the shader arrays are fixed at MaxZones
            // entries.
            int count = zones != null ? Mathf.Min(zones.Count, MaxZones) : 0;

            for (int z = 0; z < MaxZones; z++)
            {
                // Unused slots are zeroed and their tints set to white. The shader array then
                // stays full-length, and leftover zones from an earlier, larger layout do not
                // linger.
                if (z >= count)
                {
                    _seedArray[z] = Vector4.zero;
                    _colorArray[z] = Vector4.zero;
                    _texParams[z] = Vector4.zero;
                    _layerSlices[z] = Vector4.zero;
                    _layerThresh[z] = Vector4.zero;
                    _layerPattern[z] = Vector4.zero;
                    for (int l = 0; l < MaxLayers; l++)
                        _layerTints[l][z] = Vector4.one;
                    continue;
                }

                var zone = zones[z];
                // A zone whose profile was removed or lost falls back to the default profile
                // instead of failing.
                var profile = zone.profile != null ? zone.profile : BiomeProfile.Fallback();
                bool textured = profile.UsesTextures;

                // w flags texture mode. 0 makes the shader use the rock colour and strength from
                // _colorArray.
                _seedArray[z] = new Vector4(zone.seed.x, zone.seed.y, zone.seed.z, textured ? 1f : 0f);
                var rock = profile.rockColor;
                _colorArray[z] = new Vector4(rock.r, rock.g, rock.b, Mathf.Clamp01(profile.tintStrength));

                int layerCount = textured ? profile.ActiveLayerCount : 0;
                var layerSlice = new float[MaxLayers];
                for (int l = 0; l < MaxLayers; l++)
                {
                    Color tint = Color.white;
                    if (l < layerCount)
                    {
                        var layer = profile.materialLayers[l];
                        tint = LayerBaseColor(layer.material) * layer.tint;
                        layerSlice[l] = SliceFor(LayerAlbedo(layer.material), slices, sliceOf);
                    }
                    _layerTints[l][z] = new Vector4(tint.r, tint.g, tint.b, tint.a);
                }

                _texParams[z] = new Vector4(layerCount,
                    Mathf.Max(profile.triplanarScale, 0.001f),
                    Mathf.Clamp(profile.layerBlendWidth, 0.001f, 0.5f),
                    layerSlice[4]);
                _layerSlices[z] = new Vector4(layerSlice[0], layerSlice[1], layerSlice[2], layerSlice[3]);
                _layerThresh[z] = LayerThresholds(textured ? profile : null, layerCount);
                _layerPattern[z] = LayerPattern(textured ? profile : null);
            }

            BuildLayerArray(slices);
            _lookBuilt = true;
        }

        static Vector4 LayerPattern(BiomeProfile p)
        {
            if (p == null)
                return Vector4.zero;

            switch (p.layerPattern)
            {
                case BiomeLayerPattern.Patches:
                    return new Vector4(1f,
                        Mathf.Max(0.05f, Mathf.Min(p.patchSizeRange.x, p.patchSizeRange.y)),
                        Mathf.Max(0.05f, Mathf.Max(p.patchSizeRange.x, p.patchSizeRange.y)), 0f);
                case BiomeLayerPattern.Stripes:
                    return new Vector4(2f,
                        Mathf.Max(0.05f, Mathf.Min(p.stripeSizeRange.x, p.stripeSizeRange.y)),
                        Mathf.Max(0.05f, Mathf.Max(p.stripeSizeRange.x, p.stripeSizeRange.y)), 0f);
                default:
                    return Vector4.zero;
            }
        }

        // Cumulative upper bounds of layers 0..3 as fractions of the summed height shares
        // (even split when no layer has a share).
        static Vector4 LayerThresholds(BiomeProfile p, int layerCount)
        {
            var thresholds = new Vector4(1f, 1f, 1f, 1f);
            // With no profile, or fewer than two layers, all thresholds stay at 1, so layer 0
            // covers the full height.
            if (p == null || layerCount < 2)
                return thresholds;

            float total = 0f;
            for (int l = 0; l < layerCount; l++)
                total += Mathf.Max(0f, p.materialLayers[l].heightShare);

            // When every height share is zero or negative, the layers split evenly. With 3 layers
            // this gives t0 = 1/3, t1 = 2/3, and t2 and t3 = 1.
            if (total <= 1e-05f)
            {
                for (int t = 0; t < 4; t++)
                    thresholds[t] = t < layerCount - 1 ? (t + 1f) / layerCount : 1f;
                return thresholds;
            }

            // Each threshold is a running sum divided by the total. Shares 2, 1, 1 over 3 layers
            // give t0 = 0.5, t1 = 0.75, t2 = t3 = 1. Entries past layerCount-1 stay at 1, so the
            // last layer runs to the top.
            float running = 0f;
            for (int t = 0; t < 4; t++)
            {
                if (t < layerCount - 1)
                {
                    running += Mathf.Max(0f, p.materialLayers[t].heightShare);
                    thresholds[t] = Mathf.Clamp01(running / total);
                }
                else
                {
                    thresholds[t] = 1f;
                }
            }
            return thresholds;
        }

        static Texture2D LayerAlbedo(Material mat)
        {
            if (mat == null)
                return null;

            Texture tex = null;
            if (mat.HasProperty(BaseMapId))
                tex = mat.GetTexture(BaseMapId);
            if (tex == null && mat.HasProperty(MainTexId))
                tex = mat.GetTexture(MainTexId);
            if (tex == null)
                tex = mat.mainTexture;
            return tex as Texture2D;
        }

        static Color LayerBaseColor(Material mat)
        {
            if (mat == null)
                return Color.white;
            if (mat.HasProperty(BaseColorId))
                return mat.GetColor(BaseColorId);
            if (mat.HasProperty(ColorId))
                return mat.GetColor(ColorId);
            return Color.white;
        }

        /// <summary>
        /// Each distinct texture gets one slice, so layers sharing an albedo reuse the same slice.
        /// A null texture always maps to slice 0.
        /// </summary>
        static int SliceFor(Texture2D tex, List<Texture2D> slices, Dictionary<Texture2D, int> sliceOf)
        {
            if (tex == null)
                return 0;
            if (sliceOf.TryGetValue(tex, out int slice))
                return slice;
            slice = slices.Count;
            slices.Add(tex);
            sliceOf[tex] = slice;
            return slice;
        }

        // Pack every slice's albedo (resized through a blit) into one shared texture array.
        void BuildLayerArray(List<Texture2D> slices)
        {
            ReleaseLayerArray();

            // The resolution is snapped to a power of two. 600 becomes 512. The result is then
            // clamped to 64..2048.
            int size = Mathf.Clamp(Mathf.ClosestPowerOfTwo(textureResolution), 64, 2048);
            // Depth is at least 1. In practice the slice list always holds the reserved entry.
            int depth = Mathf.Max(1, slices.Count);

            // The array is rebuilt from scratch on every look rebuild. The previous one is
            // released first so GPU memory is not leaked.
            _layerArray = new Texture2DArray(size, size, depth, TextureFormat.RGBA32, true, false)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4,
                name = "BiomeLayers",
                hideFlags = HideFlags.HideAndDontSave,
            };

            var rt = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            var readback = new Texture2D(size, size, TextureFormat.RGBA32, true, false);
            // The previously active render target is saved, because ReadPixels reads from
            // RenderTexture.active. It is restored after the loop.
            var previousActive = RenderTexture.active;

            for (int s = 0; s < depth; s++)
            {
                // Blitting through a render texture resizes any source, and reads textures that
                // are not CPU-readable. Null slices become white.
                Graphics.Blit(slices[s] != null ? slices[s] : Texture2D.whiteTexture, rt);
                RenderTexture.active = rt;
                readback.ReadPixels(new Rect(0f, 0f, size, size), 0, 0, false);
                // Apply(true) builds mipmaps so CopyTexture fills every mip level of the mipmapped
                // array slice.
                readback.Apply(true);
                Graphics.CopyTexture(readback, 0, _layerArray, s);
            }

            RenderTexture.active = previousActive;
            RenderTexture.ReleaseTemporary(rt);
            DestroyImmediateSafe(readback);
        }

        void ReleaseLayerArray()
        {
            if (_layerArray == null)
                return;
            DestroyImmediateSafe(_layerArray);
            _layerArray = null;
        }

        static void DestroyImmediateSafe(Object obj)
        {
            if (obj == null)
                return;
            // Destroy is used in play mode and DestroyImmediate in edit mode, because each is the
            // one allowed in that context.
            if (Application.isPlaying)
            {
                Destroy(obj);
                return;
            }
            DestroyImmediate(obj);
        }

        void EnsureArrays()
        {
            if (_seedArray == null) _seedArray = new Vector4[MaxZones];
            if (_colorArray == null) _colorArray = new Vector4[MaxZones];
            if (_texParams == null) _texParams = new Vector4[MaxZones];
            if (_layerSlices == null) _layerSlices = new Vector4[MaxZones];
            if (_layerThresh == null) _layerThresh = new Vector4[MaxZones];
            if (_layerPattern == null) _layerPattern = new Vector4[MaxZones];
            if (_layerTints == null)
            {
                _layerTints = new Vector4[MaxLayers][];
                for (int l = 0; l < MaxLayers; l++) _layerTints[l] = new Vector4[MaxZones];
            }
        }

        void PushToMaterial()
        {
            var landscape = Landscape;
            var mc = landscape != null ? landscape.MeshGenerator : null;
            var mat = mc != null ? mc.Material : null;
            // Materials without the biome properties are skipped, so other shaders are left
            // untouched.
            if (mat == null || !mat.HasProperty(BiomeTintStrengthId))
                return;

            // The look is built lazily. Update can run before OnEnable has filled the arrays.
            if (!_lookBuilt)
                RebuildLook();

            int count = zones != null ? Mathf.Min(zones.Count, MaxZones) : 0;
            mat.SetVectorArray(BiomeSeedsId, _seedArray);
            mat.SetVectorArray(BiomeColorsId, _colorArray);
            mat.SetVectorArray(BiomeTexParamsId, _texParams);
            mat.SetVectorArray(BiomeLayerSlicesId, _layerSlices);
            mat.SetVectorArray(BiomeLayerThreshId, _layerThresh);
            mat.SetVectorArray(BiomeLayerPatternId, _layerPattern);
            for (int l = 0; l < MaxLayers; l++)
                mat.SetVectorArray(BiomeTintIds[l], _layerTints[l]);
            if (_layerArray != null)
                mat.SetTexture(BiomeLayersId, _layerArray);
            mat.SetFloat(BiomeCountId, count);
            // The blend is floored so a 0 m border never reaches the shader as zero.
            mat.SetFloat(BiomeBlendId, Mathf.Max(borderBlend, 0.001f));
            mat.SetFloat(BiomeTintStrengthId, Mathf.Clamp01(tintStrength));
        }

        void ApplyAmbience()
        {
            // Ambience only runs in play mode, so editor scene settings are never overwritten.
            if (!applyAmbience || !Application.isPlaying || zones == null || zones.Count == 0)
                return;
            var cam = Camera.main;
            if (cam == null) return;
            var profile = GetBiomeAt(cam.transform.position);
            if (profile == null) return;

            // This is a frame-rate independent exponential approach. Speed 2 at 60 fps gives t
            // ≈ 1 - e^(-0.0333) ≈ 0.033 per frame. Speed 0 gives t = 0, which freezes the current
            // values.
            float t = 1f - Mathf.Exp(-ambienceBlendSpeed * Time.deltaTime);
            RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, profile.ambientColor, t);
            // Fog is only switched on and blended toward biomes with a positive density. A
            // zero-density biome leaves fog in whatever state it was last set to.
            if (profile.fogDensity > 0f)
            {
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, profile.fogColor, t);
                RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity, profile.fogDensity, t);
            }
        }
    }
}
