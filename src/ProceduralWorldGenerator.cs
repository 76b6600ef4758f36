using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UltimateProceduralCaves
{
    /// <summary>
    /// User-facing root component for the whole cave system.
    ///
    /// Workflow: add to a scene → press Play.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MarchingCubesMeshGenerator))]
    [RequireComponent(typeof(LandscapeDeformer))]
    [AddComponentMenu("BelnoDor/Ultimate Procedural Caves/[FPS] Procedural World Generator")]
    public sealed class ProceduralWorldGenerator : MonoBehaviour
    {
        public const string DisplayName = "[FPS] Procedural World Generator";

        [Tooltip("Store the baked terrain MESHES inside the scene file.\nON: the generated chunk meshes are saved into the scene/build - the terrain is visible in the editor without pressing Play, and Play loads instantly, BUT the scene file and the BUILD grow a lot (easily tens-hundreds of MB on dense worlds).\nOFF: the meshes are NOT stored; the terrain regenerates on Start instead - the scene/build stays small. In the editor it appears after Generate Landscape or entering Play.\nFor shipping BUILDS turn this OFF (it directly affects build size); leave it ON only while authoring if you want the baked preview to persist.")]
        [SerializeField] private bool saveLandscapeInEditor = true;

        [Tooltip("Remember the holes the player digs and restore them next time.\nON: digging is baked into the mesh and saved, so the world keeps its damage.\nOFF: every run starts from the pristine terrain.\nNote: edits made during Play reappear the NEXT time you press Play — the editor always reverts Play-mode scene changes, which is normal Unity behaviour.")]
        [SerializeField] private bool saveLandscapeDestruction = true;

        [Tooltip("Project asset that stores the digging done in Play so it is baked into the mesh and visible in the editor after you stop the game. " +
                 "Created automatically (named after the scene) on the first save. Drag in your own asset to share digging between landscapes.")]
        [SerializeField] private LandscapeDigInfo savedDigging;

        [Tooltip("Name of the save file (standalone builds). Leave empty to build one automatically from the " +
                 "scene and object name. Set a fixed value if you want several objects to share one save.")]
        [SerializeField] private string saveId = "";

        [Tooltip("How long to wait after the last dig before auto-saving, in seconds.\nHigher = fewer disk writes, but more recent digging could be lost on a crash.\nLower = saves almost immediately, at the cost of more frequent writes.")]
        [Min(0f)] [SerializeField] private float autoSaveDelay = 1.5f;

        [Tooltip("Build the terrain automatically the moment Play starts.\nON: the landscape is there as soon as the scene runs.\nOFF: nothing appears until your code calls GenerateLandscape() (e.g. after a loading screen).")]
        [SerializeField] private bool generateOnStart;

        [Tooltip("Editor only. Rebuild the terrain instantly whenever you change a setting here, so you see the result live.\nON: instant preview (best for tweaking). May stutter or lag when you change settings quickly (e.g. dragging a slider).\nOFF: nothing rebuilds until you press Generate Landscape (default; safer on large volumes).")]
        [SerializeField] private bool autoRemakeAfterEdit;

        [Tooltip("Size of the hole a Dig()/Fill() makes when no radius is given, in world metres.\nHigher = bigger scoops removed/added at once.\nLower = small, precise edits.")]
        [Min(0.05f)] [SerializeField] private float defaultRadius = 2f;

        [Tooltip("How much terrain a single dig removes or adds (0 to 1).\n1 = full effect in one click.\nLower = gentle edits that need several passes to break all the way through.")]
        [Range(0f, 1f)] [SerializeField] private float defaultStrength = 1f;

        [Tooltip("Width of the soft, feathered edge around a dig, in world metres.\nHigher = smoother, rounded rims that blend into the ground.\nLower = sharper, crisper edges (too low can look blocky).")]
        [Min(0.01f)] [SerializeField] private float defaultBlendMargin = 0.6f;

        [Tooltip("How much the dig edge wobbles, for natural rocky walls instead of a clean sphere (world metres).\nHigher = rougher, more irregular holes.\n0 = a perfectly smooth spherical scoop.")]
        [Min(0f)] [SerializeField] private float defaultNoiseAmplitude = 0.4f;

        [Tooltip("Size of the wobble pattern on a dig edge, in world metres.\nHigher = long, gentle undulations.\nLower = small, busy, jagged detail.")]
        [Min(0.1f)] [SerializeField] private float defaultNoiseScale = 2f;

        [Tooltip("Dim the scene's Directional Light (the sun) while playing so it stops shining through the terrain and lighting the caves in bright patches. " +
                 "This runs by default, so caves stay dark without any per-player setup; the original light is restored when you stop playing.\n" +
                 "OFF: leaves the directional light untouched.")]
        [SerializeField] private bool dimDirectionalLightInCaves = true;

        [Tooltip("Directional light intensity to use while playing inside the caves. 0 = fully off (recommended).")]
        [Min(0f)] [SerializeField] private float caveSunIntensity = 0f;

        [Tooltip("While playing, hide terrain chunks and ore the player cannot see, driven by the player's camera.\nON: distance-culls (and optionally off-screen-culls) chunks and ore for cheaper rendering.\nOFF: everything is always drawn (Unity's built-in frustum culling still applies).\nAdd a [FPS] Player Culling Camera to the player to pick the camera; otherwise Camera.main is used.")]
        [SerializeField] private bool cullingEnabled = true;

        [Tooltip("Hide any chunk / ore whose nearest point is farther than this from the camera, in metres.\nLower = more is culled (faster, but distant terrain pops in); higher = see farther.")]
        [Min(1f)] [SerializeField] private float cullViewDistance = 120f;

        [Tooltip("Also hide chunks/ore outside the camera's view (they stop drawing AND casting shadows).\nON: maximum culling. OFF: only distance culling (safer if you rely on off-screen shadows).")]
        [SerializeField] private bool cullOutsideView = true;

        [Tooltip("Seconds between culling passes. Higher = cheaper but coarser; lower = snappier but costlier.")]
        [Min(0f)] [SerializeField] private float cullUpdateInterval = 0.05f;

        /// <summary>
        /// Both are cached lazily by the accessors below, because Reset and Start can run before
        /// anything assigns them.
        /// </summary>
        MarchingCubesMeshGenerator _meshGenerator;
        LandscapeDeformer          _deformer;
        bool                       _saveDirty;
        float                      _lastChangeTime;

        // Directional light dimming (restored when leaving Play / destruction)
        Light  _sun;
        /// <summary>
        /// Holds the light state from before dimming, so it can be put back; only meaningful while
        /// _sunDimmed is true.
        /// </summary>
        float  _savedSunIntensity;
        bool   _savedSunEnabled;
        bool   _sunDimmed;

        // ---------- events ----------

        public event Action Generated;
        public event Action<LandscapeDeformOperation> Deformed;

        // ---------- accessors ----------

        public MarchingCubesMeshGenerator MeshGenerator
            => _meshGenerator != null ? _meshGenerator : (_meshGenerator = GetComponent<MarchingCubesMeshGenerator>());

        public LandscapeDeformer Deformer
            => _deformer != null ? _deformer : (_deformer = GetComponent<LandscapeDeformer>());

        public LandscapeColorRamp ColorRamp
            => GetComponent<LandscapeColorRamp>();

        public CaveNetworkModule CaveNetwork => GetComponent<CaveNetworkModule>();
        public ChambersModule    Chambers    => GetComponent<ChambersModule>();
        public BiomeModule       Biomes      => GetComponent<BiomeModule>();
        public OreModule         Ore         => GetComponent<OreModule>();

        public bool  SaveLandscapeDestruction { get => saveLandscapeDestruction; set => saveLandscapeDestruction = value; }
        public bool  SaveLandscapeInEditor    { get => saveLandscapeInEditor;    set => saveLandscapeInEditor    = value; }
        public LandscapeDigInfo SavedDigging  { get => savedDigging;             set => savedDigging             = value; }
        public float DefaultRadius             { get => defaultRadius;             set => defaultRadius            = Mathf.Max(0.05f, value); }
        public bool  AutoRemakeAfterEdit       { get => autoRemakeAfterEdit;       set => autoRemakeAfterEdit      = value; }
        /// <summary>
        /// With a blank id the save key is built from the scene and object names, so renaming
        /// either one orphans the old save file.
        /// </summary>
        public string SaveId => string.IsNullOrWhiteSpace(saveId)
            ? $"{gameObject.scene.name}_{gameObject.name}" : saveId;

        // ---------- lifecycle ----------

        void Reset()
        {
            // Reset runs when the component is added or reset in the editor; this is where the
            // density and colour helper components get auto-added.
            EnsureEngineComponents();
            HideEngineComponents();
        }

        void OnValidate()
        {
            HideEngineComponents();
            RemakeAfterEdit();
        }

        /// <summary>
        /// Editor only, outside Play: with Auto Remake After Edit on, rebuild the terrain once the inspector is
        /// done with a change here or on a component this generator brought (objects can't be made in OnValidate).
        /// </summary>
        internal void RemakeAfterEdit()
        {
#if UNITY_EDITOR
            if (autoRemakeAfterEdit && !Application.isPlaying)
                EditorApplication.delayCall += () => { if (this != null) GenerateLandscape(); };
#endif
        }

        void Awake()
        {
            HideEngineComponents();
        }

        /// <summary>Hide the engine components this generator auto-adds from the Inspector.</summary>
        public void HideEngineComponents()
        {
            HideComponent(GetComponent<MarchingCubesMeshGenerator>());
            HideComponent(GetComponent<LandscapeDeformer>());
            HideComponent(GetComponent<DensityGenerator>());
            HideComponent(GetComponent<LandscapeColorRamp>());
            HideComponent(GetComponent<CaveCullingSystem>());
        }

        static void HideComponent(Component component)
        {
            if (component != null) component.hideFlags |= HideFlags.HideInInspector;
        }

        void Start()
        {
            WebGlLandscapeSupport.LogStartupDiagnostics(this);

            if (Application.isPlaying)
            {
                // Uses unscaled time so the auto-save delay still passes while Time.timeScale is
                // 0, such as during a pause menu.
                _lastChangeTime = Time.unscaledTime;   // anchor the auto-save timer to now
                DimDirectionalLight();
#if UNITY_EDITOR
                // Leaving Play reloads the scene as it was; the editor's generators then take the digging from the asset.
                EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
                EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
#endif
            }

            // Load the saved digging BEFORE the terrain is built so it is baked into the mesh.
            if (saveLandscapeDestruction)
                RestoreSavedDestruction();

            if (generateOnStart)
            {
                // generateOnStart forces a full rebuild even when a baked volume exists, so loaded
                // digging is applied across the whole terrain.
                GenerateLandscape();
            }
            else if (MeshGenerator.BindBakedVolume())
            {
                // Landscape was baked — rebuild only what the loaded digging touches.
                Deformer.ScheduleLoadedOperationsRebuild();
            }
            else
            {
                // Nothing is baked to bind to, so a full build is needed whatever generateOnStart
                // says.
                GenerateLandscape();
            }

            if (Application.isPlaying)
            {
                // Warm up the deformer now so the first dig doesn't hitch.
                Deformer.Prewarm();
                // Runs after generation so the culling system starts on the finished chunks; the
                // culling settings are copied only here, at start.
                SetupCulling();
            }
        }

        /// <summary>
        /// Load the saved digging into the deformer before the terrain is built.
        ///
        /// The per-file JSON (LandscapeDestructionStore) is tried first; the project
        /// SavedDigging asset is used when no save file exists.
        /// </summary>
        void RestoreSavedDestruction()
        {
            // 1) Per-file JSON store (persistentDataPath).
            if (LandscapeDestructionStore.TryLoad(SaveId, out var ops))
            {
                // A save file wins even when its list is empty, so the project asset is never
                // replayed when that file exists.
                Deformer.LoadOperations(ops);
                return;
            }

            // 2) Project asset.
            if (savedDigging != null && savedDigging.Count > 0)
                Deformer.LoadOperations(savedDigging.operations);
        }

        void OnEnable()
        {
            // Pairs with the unsubscribe in OnDisable, which keeps disable and enable cycles from
            // subscribing twice.
            Deformer.Changed += OnDeformerChanged;
            // Enabled again in Play, the caves are dimmed again (OnDisable gave the sun back).
            if (Application.isPlaying) DimDirectionalLight();
        }

        void OnDisable()
        {
            Deformer.Changed -= OnDeformerChanged;

            // Leaving Play with unwritten changes: persist them now rather than waiting.
            if (Application.isPlaying) FlushSaveIfNeeded();
            // This also runs outside Play; it does nothing unless a dim actually happened.
            RestoreDirectionalLight();
        }

        void OnApplicationQuit()
        {
            // Quit and disable can both flush, but a second flush does nothing because the first
            // save clears _saveDirty.
            FlushSaveIfNeeded();
            RestoreDirectionalLight();
        }

        void Update()
        {
            if (!_saveDirty || !saveLandscapeDestruction) return;
            // Debounce: each dig resets _lastChangeTime, so steady digging delays the write until
            // a quiet gap of autoSaveDelay seconds.
            if (Time.unscaledTime - _lastChangeTime >= autoSaveDelay) SaveDestruction();
        }

        // ---------- public API ----------

        public void GenerateLandscape()
        {
            // Has to be set before Generate so the chunks built in this pass follow the setting.
            MeshGenerator.SaveChunksInScene = saveLandscapeInEditor;
            // The modules' edits aren't saved with the deformer, so a reopened scene's rebuild takes them again.
            LandscapeBakedEdits.ApplyToDeformer(this);
            MeshGenerator.Generate();
            Generated?.Invoke();
        }

        // ----- destruction -----

        /// <summary>Dig a spherical hole at a world position using the current default settings.</summary>
        public LandscapeDeformOperation Dig(Vector3 worldPosition)
        {
            return Dig(worldPosition, defaultRadius);
        }

        /// <summary>Dig a spherical hole of a specific radius.</summary>
        public LandscapeDeformOperation Dig(Vector3 worldPosition, float radius)
        {
            var op = LandscapeDeformOperation.Carve(
                worldPosition, radius, defaultStrength, defaultBlendMargin,
                defaultNoiseAmplitude, defaultNoiseScale);
            ApplyOperation(op);
            return op;
        }

        /// <summary>Fill (add terrain) at a world position using the current default settings.</summary>
        public LandscapeDeformOperation Fill(Vector3 worldPosition)
        {
            return Fill(worldPosition, defaultRadius);
        }

        /// <summary>Fill (add terrain) at a world position with a specific radius.</summary>
        public LandscapeDeformOperation Fill(Vector3 worldPosition, float radius)
        {
            var op = LandscapeDeformOperation.Fill(
                worldPosition, radius, defaultStrength, defaultBlendMargin,
                defaultNoiseAmplitude, defaultNoiseScale);
            ApplyOperation(op);
            return op;
        }

        /// <summary>
        /// Dig using a ray against the caves mesh colliders (must be on the given layer mask).
        /// Returns true if hit something.
        /// </summary>
        public bool DigAlongRay(Ray ray, float maxDistance, float radius, LayerMask layerMask, out RaycastHit hit)
        {
            if (Physics.Raycast(ray, out hit, maxDistance, layerMask, QueryTriggerInteraction.Ignore))
            {
                // A negative radius means "use the default"; zero is passed through unchanged.
                Dig(hit.point, radius < 0f ? defaultRadius : radius);
                return true;
            }
            return false;
        }

        public void ApplyOperation(LandscapeDeformOperation op)
        {
            Deformer.AddOperation(op);
            // Subscribers are raised after the deformer has accepted the operation.
            Deformed?.Invoke(op);
        }

        // ----- save / load for destruction -----

        /// <summary>Manually write the current destruction operations to disk.</summary>
        public void SaveDestruction()
        {
            LandscapeDestructionStore.Save(SaveId, Deformer.Operations);
#if UNITY_EDITOR
            // In the editor the digging done in Play also goes into the project asset, to show there after Play.
            if (Application.isPlaying) SaveDiggingAsset();
#endif
            // Cleared even when the store logs a write failure, so failed changes are not retried
            // until the next edit.
            _saveDirty = false;
        }

        /// <summary>
        /// Load destruction operations from disk and replay them onto the current terrain.
        /// Returns false if no save file exists.
        /// </summary>
        public bool LoadDestruction()
        {
            if (!LandscapeDestructionStore.TryLoad(SaveId, out var ops))
                return false;

            Deformer.LoadOperations(ops);
            // A full rebuild is needed because loaded operations alone do not remesh any chunks.
            GenerateLandscape();   // rebuild so the carved holes show
            return true;
        }

        public void ClearDestruction()
        {
            // This clears the operations but does not rebuild the terrain; existing holes stay
            // visible until the next generation.
            Deformer.ClearOperations();
            LandscapeDestructionStore.Delete(SaveId);
#if UNITY_EDITOR
            // The digging saved into the project asset in Play goes too, or the next Play would replay it.
            if (Application.isPlaying && DiggingAsset != null) SaveDiggingAsset();
#endif
            _saveDirty = false;
        }

#if UNITY_EDITOR
        string DiggingAssetPath => $"Assets/{gameObject.scene.name}_SavedDigging.asset";

        /// <summary>The Saved Digging asset: the field, else the one named after the scene (then held).</summary>
        LandscapeDigInfo DiggingAsset
            => savedDigging != null ? savedDigging : (savedDigging = AssetDatabase.LoadAssetAtPath<LandscapeDigInfo>(DiggingAssetPath));

        /// <summary>Write the digging into the Saved Digging asset, made (named after the scene) when the field is empty.</summary>
        void SaveDiggingAsset()
        {
            if (DiggingAsset == null)
            {
                savedDigging = ScriptableObject.CreateInstance<LandscapeDigInfo>();
                AssetDatabase.CreateAsset(savedDigging, DiggingAssetPath);
            }
            savedDigging.SetOperations(Deformer.Operations);
            EditorUtility.SetDirty(savedDigging);
        }

        static void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            if (state != PlayModeStateChange.EnteredEditMode) return;
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            foreach (var generator in FindObjectsByType<ProceduralWorldGenerator>(FindObjectsSortMode.None))
                generator.RestoreDiggingAsset();
        }

        /// <summary>Back in the editor: hold the Saved Digging asset and bake its digging into the terrain.</summary>
        void RestoreDiggingAsset()
        {
            if (!saveLandscapeDestruction || DiggingAsset == null) return;
            EditorUtility.SetDirty(this);   // the scene keeps the reference
            Deformer.LoadOperations(savedDigging.operations);
            LandscapeBakedEdits.ApplyToDeformer(this);   // the reloaded deformer holds no module edits
            if (MeshGenerator.BindBakedVolume()) Deformer.ScheduleLoadedOperationsRebuild();
        }
#endif

        // ---------- internals ----------

        void OnDeformerChanged()
        {
            _lastChangeTime = Time.unscaledTime;
            _saveDirty      = true;
        }

        void FlushSaveIfNeeded()
        {
            if (saveLandscapeDestruction && _saveDirty) SaveDestruction();
        }

        /// <summary>
        /// Make sure a CaveCullingSystem exists and reflects the generator's culling settings.
        /// </summary>
        void SetupCulling()
        {
            var culling = GetComponent<CaveCullingSystem>();
            if (culling == null) culling = gameObject.AddComponent<CaveCullingSystem>();
            // Setting the flag every call keeps a culling component added by hand hidden as well.
            culling.hideFlags           |= HideFlags.HideInInspector;   // plumbing, not for editing
            culling.viewDistance         = cullViewDistance;
            culling.cullOutsideView      = cullOutsideView;
            culling.updateInterval       = cullUpdateInterval;
            culling.enabled              = cullingEnabled;
        }

        void DimDirectionalLight()
        {
            // The _sunDimmed guard keeps a second call from saving the already-dimmed intensity as
            // the original.
            if (!dimDirectionalLightInCaves || _sunDimmed) return;
            _sun = FindDirectionalLight();
            if (_sun == null) return;

            _savedSunIntensity = _sun.intensity;
            // enabled is saved and restored even though it is not changed while dimming.
            _savedSunEnabled   = _sun.enabled;
            _sun.intensity     = caveSunIntensity;
            _sunDimmed         = true;
        }

        void RestoreDirectionalLight()
        {
            if (!_sunDimmed) return;
            if (_sun != null)
            {
                _sun.intensity = _savedSunIntensity;
                _sun.enabled   = _savedSunEnabled;
            }
            _sunDimmed = false;
        }

        static Light FindDirectionalLight()
        {
            // The lighting settings' sun takes priority; otherwise the first directional light
            // found is used, and which one that is when there are several is not defined.
            if (RenderSettings.sun != null && RenderSettings.sun.type == LightType.Directional)
                return RenderSettings.sun;

            foreach (var light in UnityEngine.Object.FindObjectsByType<Light>())
                if (light.type == LightType.Directional) return light;

            return null;
        }

        void EnsureEngineComponents()
        {
            _meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            _deformer      = GetComponent<LandscapeDeformer>();

            if (GetComponent<DensityGenerator>() == null)
            {
                var density = gameObject.AddComponent<NoiseDensityGenerator>();
                // Every added density generator is a NoiseDensityGenerator, and it is handed
                // straight to the mesh generator so that one is always wired.
                _meshGenerator.SetDensityGenerator(density);
            }

            if (GetComponent<LandscapeColorRamp>() == null)
                gameObject.AddComponent<LandscapeColorRamp>().material = _meshGenerator.Material;
        }
    }
}
