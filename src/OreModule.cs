using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UltimateProceduralCaves
{
    // OreModule owns the ORE layer:
    //
    //   • GENERATES the deposits from a CaveNetworkGraph (the single source of truth), using the
    //     shared OreField (tunnel + room surface walk). Per-point probability, surface ray-cast
    //     validation and a global cap.
    //   • Mixes biomes from the world's BiomeModule (when it has zones).
    //   • Keeps deposits REMOVABLE: a landscape dig removes the deposits in its sphere (subscribes to
    //     the generator's Deformed event), and MineAt works a deposit off one chunk at a time.
    //   • Renders each deposit as its own child GameObject, segregated under a hidden transient child.
    //   • Remembers the mined state in a small save file and slowly refills mined ore over time.
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CaveNetworkModule))]
    [AddComponentMenu("Cavernworks Studio/Ultimate Procedural Caves/[CWS] Ore Module")]
    public sealed class OreModule : MonoBehaviour
    {
        // ------------------------------------------------------------------- inspector

        [Tooltip("Generate ore automatically when the scene starts playing (after the terrain is ready). " +
                 "Turn OFF if you author ore in the editor and just want it rebuilt from the saved records.")]
        public bool generateOnStart = false;
        [Tooltip("Random fingerprint for the ore layout.\nAny value = the same ore every time (repeatable).\n0 = a fresh scatter on every Generate.")]
        public int seed = 5150;
        [Tooltip("Overall ore amount (0..1): the base chance a valid wall/floor/ceiling spot becomes ore. " +
                 "Higher = a richer, busier cave; lower = sparse, precious finds.")]
        [Range(0f, 1f)] public float density = 0.4f;
        [Tooltip("Hard cap on the number of deposits, so huge caves stay cheap. Placement stops once it is hit.")]
        [Min(1)] public int maxDeposits = 250;
        [Tooltip("Also collect a whole deposit at once when a normal dig (Landscape Shovel) removes the rock " +
                 "it sits in. ON by default — digging the wall instantly collects ore. Turn OFF if you only " +
                 "want the Ore Shovel to mine deposits one chunk at a time.")]
        public bool harvestByDigging = true;
        [Tooltip("Remember which ore was already mined and keep it mined after the game restarts. " +
                 "The mined state is written to a small save file (Application.persistentDataPath), keyed by the ore " +
                 "Seed, so reloading the world (or relaunching the game) restores exactly what the player had dug. " +
                 "Requires a fixed (non-zero) Seed so the layout is reproducible.")]
        public bool persistMinedOre = true;
        [Tooltip("Slowly regrow mined ore over time: on a timer, a little of the dug-out ore comes back " +
                 "(partly mined deposits refill and fully collected ones can reappear), up to the Refill Max " +
                 "Fraction of the original amount. Tune the pace with Refill Interval and Refill Chunks Per Tick.")]
        public bool refillOre = true;
        [Tooltip("How often (in seconds) the Refill Ore step runs. Default 60 = once a minute.")]
        [Min(1f)] public float refillIntervalSeconds = 60f;
        [Tooltip("How many mining chunks (resource units) are restored across the whole cave on each Refill tick. " +
                 "Kept small so ore regrows gradually rather than popping back all at once.")]
        [Min(1)] public int refillChunksPerTick = 3;
        [Tooltip("Upper bound on how much a deposit can regrow, as a fraction of its original yield. " +
                 "1 = ore can fully return; 0.5 = it only ever grows back to half.")]
        [Range(0f, 1f)] public float refillMaxFraction = 1f;
        [Tooltip("Size of one mined chunk, in metres. Each Ore Shovel click removes one chunk and yields one " +
                 "resource unit. Smaller = a deposit takes more clicks and yields more units; larger = fewer, bigger bites.")]
        [Min(0.1f)] public float miningChunkSize = 0.35f;
        [Tooltip("Hard cap on how many chunks (resource units) a single deposit can yield, so a huge vein isn't endless. " +
                 "The real count is the deposit's size divided by Mining Chunk Size, clamped to this.")]
        [Range(1, 64)] public int maxChunksPerDeposit = 16;
        [Tooltip("Ore Profile assets defining the resources (iron, gold, crystal, …), their look and which biomes " +
                 "they belong to. Auto-filled with the bundled set (Profiles/Ore) — add, remove or tweak any of them, " +
                 "or make your own via Create ▸ BelnoDor ▸ Ultimate Procedural Caves ▸ Ore Profile.")]
        public List<OreProfile> oreProfiles = new List<OreProfile>();

        [Tooltip("Which physics layers count as the terrain surface. Leave as Nothing to use every layer " +
                 "(automatically filtered to the landscape chunks).")]
        public LayerMask terrainRaycastMask;
        [Tooltip("Spacing of the probe points walked along each tunnel, in metres. Lower = denser sampling " +
                 "(more ore candidates, slower to generate).")]
        [Min(0.75f)] public float probeStep = 2.5f;
        [Tooltip("How many surface rays are cast at each probe point looking for walls/floor/ceiling.")]
        [Range(1, 16)] public int raysPerProbe = 3;
        [Tooltip("Extra reach of a probe ray beyond the local tunnel/room radius, in metres.")]
        [Min(0f)] public float probeReach = 2.5f;

        [Tooltip("Draw the deposits (small spheres coloured by ore) in the Scene view while selected.")]
        public bool drawDebugGizmos = true;
        [Tooltip("Print the deposit count to the Console after generating.")]
        public bool verboseLogs = false;

        // ------------------------------------------------------------------- events / output

        // Fired when a deposit is harvested (mined out, or removed when its rock was dug).
        public event Action<OreDeposit> Harvested;

        // Fired once per mined chunk (the chunk that depletes a deposit also fires Harvested).
        public event Action<OreDeposit> ChunkMined;

        public IReadOnlyList<OreDeposit> Deposits => deposits;
        public Transform VisualRoot => _holder;
        public int DepositCount => deposits != null ? deposits.Count : 0;

        public CaveNetworkModule NetworkModule => GetComponent<CaveNetworkModule>();
        public ChambersModule Chambers => GetComponent<ChambersModule>();
        public BiomeModule Biomes => GetComponent<BiomeModule>();
        public ProceduralWorldGenerator Landscape => GetComponent<ProceduralWorldGenerator>();

        // ------------------------------------------------------------------- backing store

        [SerializeField, HideInInspector] private List<OreDeposit> deposits = new List<OreDeposit>();
        private readonly List<GameObject> _instances = new List<GameObject>();
        private readonly Dictionary<OreProfile, Material> _materials = new Dictionary<OreProfile, Material>();
        private readonly Dictionary<OreProfile, Mesh[]> _meshVariants = new Dictionary<OreProfile, Mesh[]>();
        private readonly RaycastHit[] _rayBuffer = new RaycastHit[16];
        private Transform _holder;                      // hidden transient child holding the visuals
        private bool _subscribed;                       // Deformed is subscribed
        private const string HolderName = "Ore (generated)";

        // Pristine snapshot captured right after a fresh Generate (and after a load). Mining and the
        // persistence step both measure against this: chunksLeft < Original = "mined" (saved as a
        // residual), chunksLeft == Original = untouched (not stored).
        private readonly List<OreDeposit> _original = new List<OreDeposit>();

        private Coroutine _refillRoutine;

        // ============================================================== generation (command)

        public void GenerateOre()
        {
            ProceduralWorldGenerator land = Landscape;
            CaveNetworkModule net = NetworkModule;
            if (land == null || net == null) { Debug.LogError("OreModule: needs a Procedural World Generator with a Cave Network Module.", this); return; }
            CaveNetworkGraph graph = net.Network;
            if (graph == null || graph.NodeCount == 0) { Debug.LogWarning("OreModule: the network has no nodes — generate the Cave Network first.", this); return; }

            var mc = land.MeshGenerator;
            if (mc == null || !mc.IsGenerated) land.GenerateLandscape();
            // Syncing transforms lets the surface ray casts see colliders the landscape just
            // created this frame.
            Physics.SyncTransforms();

            System.Random rng = new System.Random(ModuleUtility.ResolveSeed(seed));
            OreProfile[] profiles = EffectiveProfiles();

            // Biome mix: with zones, a surface point's tags are its zone blend's tags.
            BiomeModule biomes = Biomes;
            bool mix = biomes != null && biomes.ZoneCount > 0;

            // Candidates from the graph (the authority): tunnels + rooms.
            IReadOnlyList<CaveRoom> rooms = Chambers != null ? Chambers.Rooms : null;
            var settings = new OreField.Settings
            {
                density = density,
                maxDeposits = maxDeposits,
                probeStep = probeStep,
                raysPerProbe = raysPerProbe,
                probeReach = probeReach,
                mask = LandscapeScatter.ResolveMask(terrainRaycastMask),
            };
            // The returned list replaces the serialized deposits outright, so any earlier mined
            // state is dropped from the live list.
            deposits = OreField.Generate(graph, rooms, biomes, mix, profiles, in settings, rng, _rayBuffer);

            // Each fresh deposit comes straight from a generate pass, so it is fully chunked. Stamp
            // it with its resource's current chunk budget (the profile can change between generates).
            for (var i = 0; i < deposits.Count; i++)
            {
                OreDeposit d = deposits[i];
                // OreField numbers the profiles without the list's empty slots; the deposit keeps its slot in the list.
                d.profileIndex = oreProfiles != null ? oreProfiles.IndexOf(profiles[d.profileIndex]) : -1;
                // The chunk count is stamped at full budget here, so the snapshot taken next is
                // the pristine baseline for save and refill.
                d.chunksLeft = TotalChunks(d, ProfileFor(d, oreProfiles));
                deposits[i] = d;
            }

            // The snapshot must be taken before the visuals are rebuilt and before any saved state
            // is applied.
            CaptureOriginal();
            RebuildInstances();
            if (verboseLogs) Debug.Log($"OreModule: {deposits.Count} deposits (biomes: {(mix ? "on" : "off")}).", this);
        }

        public void ClearOre()
        {
            deposits.Clear();
            // Once the snapshot is empty, saving and refill both become no-ops until the next
            // Generate or Start.
            _original.Clear();  // a cleared snapshot has nothing to restore
            RebuildInstances();
        }

        // ============================================================== visuals (derivative)

        public void RebuildInstances()
        {
            // Destroying the holder also frees the cached meshes and auto-materials, so they are
            // rebuilt from the current profiles.
            DestroyHolder();
            // Also clear holders orphaned by a lost instance reference (domain reload, duplicate,
            // or an earlier exception) so re-eval never stacks a second pile of duplicates.
            SweepStrayHolders();
            // An empty list leaves no holder at all.
            if (deposits == null || deposits.Count == 0) return;

            _holder = new GameObject(HolderName).transform;
            // The holder and its children are marked not to be saved, so the visuals are always
            // rebuilt from the serialized deposits.
            MarkTransient(_holder.gameObject);
            _holder.SetParent(transform, false);
            _instances.Clear();

            for (var i = 0; i < deposits.Count; i++)
                _instances.Add(BuildDeposit(deposits[i], ProfileFor(deposits[i], oreProfiles)));
        }

        // ============================================================== harvesting (removable)

        // Remove every deposit within `radius` (metres) of a world-space point — used when a
        // normal landscape dig (Deform) removes the rock the deposits were embedded in.
        public int HarvestNear(Vector3 worldCenter, float radius)
        {
            if (deposits == null || deposits.Count == 0) return 0;
            float r2 = radius * radius;
            var removed = 0;
            // Walk backwards so RemoveAt does not shift the indices still to be visited.
            // _instances is kept parallel to deposits, index for index, so both lists lose the
            // same slot.
            for (var i = deposits.Count - 1; i >= 0; i--)
            {
                if ((deposits[i].position - worldCenter).sqrMagnitude > r2) continue;
                OreDeposit d = deposits[i];
                // The bounds checks let this work even when the visuals were never built, leaving
                // _instances shorter than deposits.
                if (i < _instances.Count && _instances[i] != null) SafeDestroy(_instances[i]);
                if (i < _instances.Count) _instances.RemoveAt(i);
                deposits.RemoveAt(i);
                removed++;
                Harvested?.Invoke(d);
            }
            // The file is written once per dig, not once per removed deposit.
            if (removed > 0) SaveMinedStateIfEnabled();
            return removed;
        }

        // Mine one chunk from the nearest deposit within `radius` of a world-space point. Returns true
        // when a deposit was hit; `mined` is that deposit's state (chunksLeft is the count remaining
        // AFTER this chunk), `depleted` is true when its last chunk was taken and the deposit was removed.
        public bool MineAt(Vector3 worldPoint, float radius, out OreDeposit mined, out bool depleted)
        {
            mined = default;
            depleted = false;
            if (deposits == null || deposits.Count == 0) return false;

            // Nearest deposit within the radius of the hit point.
            float best = radius * radius;
            var bestI = -1;
            for (var i = 0; i < deposits.Count; i++)
            {
                float d2 = (deposits[i].position - worldPoint).sqrMagnitude;
                if (d2 > best) continue;
                best = d2;
                bestI = i;
            }
            if (bestI < 0) return false;
            return MineIndex(bestI, out mined, out depleted);
        }

        // Point-only convenience (kept so existing callers keep compiling).
        public bool MineAt(Vector3 worldPoint, float radius) => MineAt(worldPoint, radius, out _, out _);

        // Shared chunk-mining core: works one resource-unit chunk off the deposit at index `i`.
        // A deposit without a known chunk count starts from its full budget (deposit size / chunk
        // size, clamped); every hit then takes one chunk.
        private bool MineIndex(int i, out OreDeposit mined, out bool depleted)
        {
            mined = default;
            depleted = false;
            if (i < 0 || i >= deposits.Count) return false;
            OreDeposit d = deposits[i];

            OreProfile profile = ProfileFor(d, oreProfiles);
            int total = TotalChunks(d, profile);
            // A chunksLeft of 0 or less is read as "never counted", so the deposit starts from its
            // full budget. A live deposit never sits at 0, because reaching 0 removes it.
            if (d.chunksLeft <= 0) d.chunksLeft = total; // unknown yield: start from the full budget

            // Max keeps the count from going negative before the depletion test.
            d.chunksLeft = Mathf.Max(0, d.chunksLeft - 1);
            deposits[i] = d;
            mined = d;
            // ChunkMined fires before any removal, so handlers still see the chunk that empties a
            // deposit. Harvested follows for that same deposit.
            ChunkMined?.Invoke(d);

            if (d.chunksLeft <= 0)
            {
                // Same parallel-list removal as HarvestNear: drop the visual and the deposit at
                // the same index.
                if (i < _instances.Count && _instances[i] != null) SafeDestroy(_instances[i]);
                if (i < _instances.Count) _instances.RemoveAt(i);
                deposits.RemoveAt(i);
                depleted = true;
                Harvested?.Invoke(d);
            }
            else if (i < _instances.Count && _instances[i] != null
                     && !(profile != null && profile.renderMode == OreRenderMode.Prefab && profile.prefabOverride != null))
            {
                // Shrink the visual with the remaining chunks. Prefab-mode children are authored
                // objects — never scale those.
                _instances[i].transform.localScale = Vector3.one * VisualScale(d, total);
            }
            // Every mined chunk rewrites the save file while persistence is on and the game is
            // playing.
            SaveMinedStateIfEnabled();
            return true;
        }

        // Total chunks a deposit of this resource yields: its size (spread × 2.2 × scale) over the
        // chunk size, clamped to [1, the cap].
        private int TotalChunks(OreDeposit d, OreProfile profile)
        {
            // Spread and scale are floored at 0.2, and a missing profile counts as spread 0.5. For
            // example, spread 0.5 and scale 1 give a size of 1.1 m. With a 0.35 m chunk that is
            // 1.1 / 0.35 ≈ 3.14, which rounds to 3 chunks and is then clamped to [1,
            // maxChunksPerDeposit].
            float size = Mathf.Max(0.2f, profile != null ? profile.spread : 0.5f)
                * 2.2f * Mathf.Max(0.2f, d.scale);
            return Mathf.Clamp(Mathf.RoundToInt(size / Mathf.Max(0.1f, miningChunkSize)),
                1, Mathf.Max(1, maxChunksPerDeposit));
        }

        // The chunk-boundary build reads as progressive depletion: visual scale tracks the
        // remaining fraction (never below 40 % so a nearly mined vein stays legible).
        private float VisualScale(OreDeposit d, int total)
        {
            // The base scale is floored at 0.05 so a tiny deposit still renders.
            float s = Mathf.Max(0.05f, d.scale);
            if (total <= 0) return s;
            // A count of 0 or less is shown as full size, matching the "unknown means full budget"
            // rule in MineIndex. For example, 1 chunk left of 3 gives frac 0.333, and Lerp(0.4, 1,
            // 0.333) = 0.6 times the base scale.
            float frac = Mathf.Clamp01((d.chunksLeft <= 0 ? total : d.chunksLeft) / (float)total);
            return s * Mathf.Lerp(0.4f, 1f, frac);
        }

        // Nearest deposit to a point, or false when there are none at all.
        public bool TryGetNearest(Vector3 worldPoint, out OreDeposit deposit)
        {
            deposit = default;
            if (deposits == null || deposits.Count == 0) return false;
            // Unlike MineAt, there is no radius limit here. Any non-empty list returns its closest
            // deposit.
            float best = float.PositiveInfinity;
            for (var i = 0; i < deposits.Count; i++)
            {
                float d2 = (deposits[i].position - worldPoint).sqrMagnitude;
                if (d2 >= best) continue;
                best = d2;
                deposit = deposits[i];
            }
            return true;
        }

        // ============================================================== persistence (save/load)

        // Mined-ore save format: tiny JSON holding a signature (seed) + a list of residual entries.
        // Stored under Application.persistentDataPath keyed by scene + module + seed so each world
        // keeps its own file.
        [Serializable]
        private sealed class OreMinedState
        {
            public int seed;
            public List<OreMinedEntry> entries = new List<OreMinedEntry>();
        }

        [Serializable]
        private struct OreMinedEntry
        {
            public Vector3 position;   // exact deposit position from generation
            public int chunksLeft;     // residual mining chunks (0 = depleted)
        }

        public void ClearSavedMinedState()
        {
            // A missing file is not an error. I/O failures are logged as warnings rather than
            // thrown.
            try { string p = SavePath(); if (File.Exists(p)) File.Delete(p); }
            catch (Exception e) { Debug.LogWarning("OreModule: could not delete the mined-ore save file — " + e.Message, this); }
        }

        // Record the current deposits as the pristine snapshot for later mining/refill diffs.
        private void CaptureOriginal()
        {
            _original.Clear();
            if (deposits == null) return;
            _original.AddRange(deposits);
        }

        // Build the per-world save path: <persistentDataPath>/UPC_Ore_[Scene]_[Module]_[Seed].json
        private string SavePath()
        {
            string scene = (gameObject.scene.IsValid() && !string.IsNullOrEmpty(gameObject.scene.name))
                ? gameObject.scene.name
                : "Scene";
            // The file name includes the GameObject name and the seed, so renaming the object or
            // changing the seed points to a different save file.
            string file = $"UPC_Ore_{Sanitize(scene)}_{Sanitize(name)}_{seed}.json";
            return Path.Combine(Application.persistentDataPath, file);
        }

        // Path-safety: keep the file name portable across platforms (no path separators, invalid chars, or spaces).
        private static string Sanitize(string s)
        {
            if (string.IsNullOrEmpty(s)) return "_";
            // Invalid characters and spaces become underscores, so a scene named "Cave A" becomes
            // "Cave_A". A null or empty name becomes "_".
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s.Replace(' ', '_');
        }

        // Save every deposit that changed (mined below its pristine yield, or depleted —
        // depleted deposits are removed from the live set, so they are detected as ORIGINALLY present
        // but now MISSING and stored as chunksLeft 0).
        private void SaveMinedStateIfEnabled()
        {
            // Saving runs only in Play Mode, so mining done while editing never writes a file.
            // Without a snapshot there is no baseline to diff against, so nothing is saved.
            if (!persistMinedOre || !Application.isPlaying) return;
            if (_original.Count == 0) return; // nothing to remember (no fresh generate yet)

            var state = new OreMinedState { seed = seed };

            // Only deposits below their full yield are written, so an untouched cave saves an
            // empty entry list. For example, a 3-chunk deposit mined once is stored as 2, and a
            // removed one is stored as 0.
            for (var i = 0; i < _original.Count; i++)
            {
                OreDeposit o = _original[i];
                int total = TotalChunks(o, ProfileFor(o, oreProfiles));
                // Deposits are matched by position, not list index, because removal and refill
                // reorder the live list relative to the snapshot.
                int idx = IndexByPosition(deposits, o.position);
                int left = idx >= 0 ? deposits[idx].chunksLeft : 0;   // 0 when the deposit is gone (depleted)
                if (left < total) state.entries.Add(new OreMinedEntry { position = o.position, chunksLeft = left });
            }

            // A failed write only logs a warning, so gameplay continues without the save.
            try { File.WriteAllText(SavePath(), JsonUtility.ToJson(state)); }
            catch (Exception e) { Debug.LogWarning("OreModule: could not save mined ore — " + e.Message, this); }
        }

        // Load + apply the mined-ore save against the LIVE deposit list. Returns true when the live
        // list is changed (so the caller may rebuild visuals once). No-op for missing files, decode
        // failures, or a seed that no longer matches.
        private bool LoadMinedStateIfEnabled()
        {
            // Loading, like saving, runs only in Play Mode and needs live deposits to apply
            // residuals to.
            if (!persistMinedOre || !Application.isPlaying) return false;
            if (deposits == null || deposits.Count == 0) return false;

            OreMinedState state;
            try
            {
                string path = SavePath();
                if (!File.Exists(path)) return false;
                state = JsonUtility.FromJson<OreMinedState>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogWarning("OreModule: could not load mined ore — " + e.Message, this);
                return false;
            }
            if (state == null || state.entries == null) return false;
            // The file name already carries the seed, so this check only guards a file whose
            // contents were written with a different seed.
            if (state.seed != seed) return false; // layout changed since the save

            bool changed = false;
            // Iterate backwards because depleted entries are removed in place.
            for (var i = deposits.Count - 1; i >= 0; i--)
            {
                int idx = IndexByPosition(state.entries, deposits[i].position);
                // The eps match tolerates small float drift in positions read back from JSON.
                if (idx < 0) continue;                                      // no saved residual: untouched
                int left = state.entries[idx].chunksLeft;
                if (left <= 0)
                {
                    deposits.RemoveAt(i);
                    changed = true;
                }
                else if (deposits[i].chunksLeft != left)
                {
                    OreDeposit d = deposits[i];
                    d.chunksLeft = left;
                    deposits[i] = d;
                    changed = true;
                }
            }
            return changed;
        }

        // ============================================================== slow refill

        // Start / stop the Refill Ore coroutine. Called from OnEnable/Start and OnDisable/OnDestroy;
        // harmless in Edit Mode (no-op unless isPlaying).
        private void StartRefill()
        {
            // OnEnable and Start both call this, so the null check keeps a second coroutine from
            // starting.
            if (!Application.isPlaying || _refillRoutine != null) return;
            _refillRoutine = StartCoroutine(RefillLoop());
        }

        private void StopRefill()
        {
            if (_refillRoutine != null) { StopCoroutine(_refillRoutine); _refillRoutine = null; }
        }

        // Waits the interval each tick, then regrows mined ore via RefillTick().
        // Loops forever until the coroutine is stopped (or the GameObject is destroyed).
        private IEnumerator RefillLoop()
        {
            while (true)
            {
                // Each tick waits first, so nothing regrows at startup. The interval is floored at
                // 1 s even if the field is set lower from code.
                yield return new WaitForSeconds(Mathf.Max(1f, refillIntervalSeconds));
                // Turning refillOre off pauses regrowth without stopping the coroutine, so it
                // resumes on the next tick.
                if (refillOre) RefillTick();
            }
        }

        // One refill pass: up to refillChunksPerTick chunks are restored, walking the pristine
        // snapshot in order (partly mined deposits grow, fully collected ones reappear). Bounded by
        // _original (no new scatter) and a per-deposit ceiling = refillMaxFraction of its pristine
        // yield. Visual + save updates only when something changed.
        public void RefillTick()
        {
            if (_original.Count == 0) return;

            // The budget is shared across the whole cave and is spent in snapshot order. Deposits
            // earlier in _original therefore regrow before later ones.
            int budget = Mathf.Max(1, refillChunksPerTick);
            bool changed = false;

            for (var o = 0; o < _original.Count && budget > 0; o++)
            {
                OreDeposit recipe = _original[o];
                OreProfile profile = ProfileFor(recipe, oreProfiles);
                int total = TotalChunks(recipe, profile);

                // The ceiling is at least 1 chunk and at most the full yield. For example, a total
                // of 3 with a 0.5 fraction gives ceil(1.5) = 2. Even a fraction of 0 lets a
                // collected deposit return with 1 chunk.
                int ceiling = Mathf.Clamp(Mathf.CeilToInt(total * refillMaxFraction), 1, total);
                int idx = IndexByPosition(deposits, recipe.position);
                // A deposit missing from the live list counts as 0, so it becomes a candidate to
                // reappear.
                int current = idx >= 0 ? deposits[idx].chunksLeft : 0;
                if (current >= ceiling) continue;

                // Each deposit gains at most one chunk per pass, which spreads the budget across
                // several deposits.
                current += 1;
                if (idx >= 0)
                {
                    OreDeposit d = deposits[idx];
                    d.chunksLeft = current;
                    deposits[idx] = d;
                }
                else
                {
                    OreDeposit d = recipe;
                    d.chunksLeft = current;
                    // A re-added deposit is appended, so the live order no longer matches
                    // _original. This is why lookups go by position.
                    deposits.Add(d);   // fully collected deposit re-blooms from its pristine spot
                }
                budget--;
                changed = true;
            }

            if (!changed) return;  // no work — nothing to rebuild, don't churn the save file
            // Appending breaks the index pairing with _instances, so all visuals are rebuilt
            // instead of patched.
            RebuildInstances();
            SaveMinedStateIfEnabled();
        }

        // Positional index search. Two overloads: the LIVE deposits, and the SAVED entries (positions
        // must survive the JsonUtility round-trip) with a small epsilon.
        // eps = 0.01f is generous enough to tolerate float round-trip but tight enough not to confuse
        // two adjacent deposits.
        private static int IndexByPosition(List<OreDeposit> list, Vector3 pos, float eps = 0.01f)
        {
            if (list == null) return -1;
            // Compares squared distances. 0.01 m squared is 1e-4.
            float eps2 = eps * eps;
            for (var i = 0; i < list.Count; i++)
                if ((list[i].position - pos).sqrMagnitude <= eps2) return i;
            return -1;
        }

        private static int IndexByPosition(List<OreMinedEntry> list, Vector3 pos, float eps = 0.01f)
        {
            if (list == null) return -1;
            float eps2 = eps * eps;
            for (var i = 0; i < list.Count; i++)
                if ((list[i].position - pos).sqrMagnitude <= eps2) return i;
            return -1;
        }

        // ============================================================== lifecycle + world events

        private void OnEnable()
        {
            Subscribe();
            // Redraw the visuals from the serialized deposits when they are missing.
            if (deposits != null && deposits.Count > 0 && _holder == null) RebuildInstances();
            StartRefill();
        }

        private void Start()
        {
            // Runtime only: the serialized deposits are the design in the editor.
            if (!Application.isPlaying) return;
            if (generateOnStart) StartCoroutine(GenerateWhenReady());
            else if (deposits != null && deposits.Count > 0)
            {
                // Serialized deposits are the only live copy of a previously generated layout — snapshot them
                // BEFORE any save restore mutates the live list (so mining diffs and refill have a baseline).
                CaptureOriginal();
                // Rebuild when the load changed the list, or when no visuals exist yet.
                if (LoadMinedStateIfEnabled() || _holder == null) RebuildInstances();
            }
            StartRefill();
        }

        private void OnDisable()
        {
            Unsubscribe();
            StopRefill();
        }

        private void OnDestroy()
        {
            Unsubscribe();
            StopRefill();
            DestroyHolder();
        }

        // Wait for the landscape, generate, then re-apply any mined residuals saved on a previous run
        // (visuals churn only when needed).
        private IEnumerator GenerateWhenReady()
        {
            ProceduralWorldGenerator land = Landscape;
            MarchingCubesMeshGenerator mc = land != null ? land.MeshGenerator : null;
            // Waits at most 240 frames for the mesh. After that, GenerateOre runs anyway and
            // generates the landscape itself if needed.
            for (var i = 0; i < 240 && (mc == null || !mc.IsGenerated); i++)
            {
                yield return null;
                mc = land != null ? land.MeshGenerator : null;
            }
            GenerateOre();
            // The residuals are applied after the fresh generate, which replaced the snapshot with
            // the full layout.
            if (LoadMinedStateIfEnabled()) RebuildInstances();
        }

        private void Subscribe()
        {
            // Dig harvesting is wired up only in Play Mode. harvestByDigging is read at subscribe
            // time, so changing it later takes effect on the next enable.
            if (_subscribed || !Application.isPlaying) return;
            if (!harvestByDigging) return;              // per-module off-switch
            ProceduralWorldGenerator land = Landscape;
            if (land == null) return;
            land.Deformed += OnLandscapeDeformed;
            _subscribed = true;
        }

        private void Unsubscribe()
        {
            if (!_subscribed) return;
            ProceduralWorldGenerator land = Landscape;
            // Unsubscribing against the current Landscape is only effective if that is the same
            // generator that was subscribed.
            if (land != null) land.Deformed -= OnLandscapeDeformed;
            _subscribed = false;
        }

        // A dig removes the deposits inside its sphere — their host rock is gone.
        private void OnLandscapeDeformed(LandscapeDeformOperation op)
        {
            // Only Carve operations (digs) remove deposits. Other deform types leave the ore in place.
            if (op.Type != LandscapeDeformType.Carve) return;
            HarvestNear(op.Center, op.Radius);
        }

        // ============================================================== visuals

        private OreProfile[] EffectiveProfiles()
        {
            return ModuleUtility.EffectiveProfiles(oreProfiles, OreProfile.Fallback);
        }

        // Profile for a deposit, matched by both identity and tag so a serialized index can
        // never cross-wire into the wrong ore when the profile set changes.
        private static OreProfile ProfileFor(OreDeposit d, List<OreProfile> profiles)
        {
            if (profiles != null)
            {
                // The stored index is trusted only when the profile at that slot still carries the
                // same tag. Otherwise the lookup falls back to a tag search, and then to the
                // fallback profile.
                if (d.profileIndex >= 0 && d.profileIndex < profiles.Count
                    && profiles[d.profileIndex] != null && profiles[d.profileIndex].tag == d.tag)
                    return profiles[d.profileIndex];
                for (var i = 0; i < profiles.Count; i++)
                    if (profiles[i] != null && profiles[i].tag == d.tag) return profiles[i];
            }
            return OreProfile.Fallback();
        }

        private GameObject BuildDeposit(OreDeposit d, OreProfile profile)
        {
            // A near-zero normal falls back to up, so FromToRotation gets a valid direction.
            Vector3 n = d.normal.sqrMagnitude > 1e-4f ? d.normal.normalized : Vector3.up;
            // Deterministic per-deposit spin (golden ratio), shared by both render modes.
            float spin = Mathf.Repeat(d.variant * 0.618034f, 1f) * 360f;
            Quaternion rot = Quaternion.AngleAxis(spin, n) * Quaternion.FromToRotation(Vector3.up, n);

            if (profile.renderMode == OreRenderMode.Prefab && profile.prefabOverride != null)
            {
                GameObject go = Instantiate(profile.prefabOverride, d.position, rot, _holder);
                MarkTransient(go);
                return go;
            }

            // Mesh mode (default) — a child named after the resource tag with a cluster mesh and material.
            var visual = new GameObject("Ore_" + profile.tag);
            MarkTransient(visual);
            visual.transform.SetParent(_holder, false);
            visual.transform.SetPositionAndRotation(d.position, rot);
            // The starting scale already reflects any residual chunks, so restored or refilled
            // deposits appear shrunk.
            visual.transform.localScale = Vector3.one * VisualScale(d, TotalChunks(d, profile));

            visual.AddComponent<MeshFilter>().sharedMesh = GetVariantMesh(profile, d.variant);
            visual.AddComponent<MeshRenderer>().sharedMaterial = GetMaterial(profile);
            return visual;
        }

        private Mesh GetVariantMesh(OreProfile profile, int variant)
        {
            if (!_meshVariants.TryGetValue(profile, out Mesh[] cache) || cache == null)
            {
                // The number of mesh variants per profile is clamped to 1..8.
                cache = new Mesh[Mathf.Clamp(profile.variantCount, 1, 8)];
                _meshVariants[profile] = cache;
            }
            // Masking the sign bit keeps the modulo non-negative for negative variant values.
            int slot = (variant & int.MaxValue) % cache.Length;
            if (cache[slot] == null)
            {
                // The mesh seed depends only on the tag and the slot, so a given variant builds
                // the same mesh within a session.
                int seedFor = (profile.tag != null ? profile.tag.GetHashCode() : 0) * 486187739 + slot * 97 + 1;
                cache[slot] = OreClusterMesh.Build(profile, seedFor);
            }
            return cache[slot];
        }

        private Material GetMaterial(OreProfile profile)
        {
            // An assigned material is used as-is and never cached, so DestroyHolder never destroys
            // it.
            if (profile.material != null) return profile.material;
            if (_materials.TryGetValue(profile, out Material mat) && mat != null) return mat;
            Material auto = CreateAutoMaterial(profile);
            _materials[profile] = auto;
            return auto;
        }

        // Pick the lit shader off the render pipeline: URP's Lit, else URP Simple Lit, else Standard.
        private static Material CreateAutoMaterial(OreProfile profile)
        {
            Shader lit = Shader.Find("Universal Render Pipeline/Lit")
                      ?? Shader.Find("Universal Render Pipeline/Simple Lit")
                      ?? Shader.Find("Standard");
            // HideAndDontSave keeps the generated material out of the scene file. DestroyHolder
            // frees it explicitly.
            var mat = new Material(lit)
            {
                name = "Ore_" + profile.tag,
                hideFlags = HideFlags.HideAndDontSave
            };

            Color c = profile.baseColor;
            c.a = 1f;   // always opaque
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);   // URP Lit / Simple Lit
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", c);           // Standard
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", profile.metallic);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", profile.smoothness);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", profile.smoothness); // Standard

            // Emission must be enabled BOTH in the shader (_EMISSION keyword / _EmissionColor) and
            // in the material's GI flags — the pair is what makes glowing ore actually glow.
            if (profile.emissionIntensity > 0f)
            {
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                Color emission = profile.emissionColor * profile.emissionIntensity;
                if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", emission);
            }
            else
            {
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
            }
            // 2000 is the opaque geometry queue, which keeps the ore sorted with the rock.
            mat.renderQueue = 2000;   // geometry queue
            return mat;
        }

        private void DestroyHolder()
        {
            _instances.Clear();
            if (_holder != null) SafeDestroy(_holder.gameObject);
            _holder = null;
            // Only auto-created materials and built meshes are in these caches, so only those are
            // destroyed.
            foreach (Material mat in _materials.Values) if (mat != null) SafeDestroy(mat);
            _materials.Clear();
            foreach (Mesh[] cache in _meshVariants.Values)
                if (cache != null)
                    for (var m = 0; m < cache.Length; m++) if (cache[m] != null) SafeDestroy(cache[m]);
            _meshVariants.Clear();
        }

        // Destroy child holders this module created in an earlier pass that its reference lost —
        // script reload mid-regeneration, a duplicated component, or an exception between clear
        // and rebuild. A child NAMED HolderName that we don't own is treated as ours.
        private void SweepStrayHolders()
        {
            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                // The holder currently owned by this module is skipped by reference. Any other
                // child with the holder name is removed.
                if (child != null && child != _holder && child.name == HolderName)
                    SafeDestroy(child.gameObject);
            }
        }

        private static void MarkTransient(GameObject go)
        {
            // These flags keep the generated objects out of both saved scenes and builds, and stop
            // them from being edited in the Inspector.
            go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
        }

        private static void SafeDestroy(UnityEngine.Object o)
        {
            if (o == null) return;
            // Outside Play Mode, the deferred Destroy is not available, so the object is destroyed
            // immediately instead.
            if (Application.isPlaying) UnityEngine.Object.Destroy(o);
            else UnityEngine.Object.DestroyImmediate(o);
        }
    }
}
