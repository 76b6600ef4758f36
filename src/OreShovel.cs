/*
 * Mines ore deposits found along an aim ray, falls back to digging terrain with a linked shovel,
 * and draws a small IMGUI HUD. Each frame Update keeps OnChunkMined subscribed to the current
 * module and expires old pop-ups. Then, if built-in input is on, it probes the aim for the
 * crosshair and, once the mining interval has passed, tries ore first and terrain second. Mined
 * chunks arrive through the module's event, whether they came from this shovel or elsewhere. They
 * become stacked pop-ups that OnGUI fades out and PruneToasts removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// First-person ore digger driven by an aim ray. Each mine fires a ray from the aim origin;
    /// the owning <see cref="OreModule"/> mines the deposit nearest to the hit point within
    /// <see cref="pickRadius"/>. If no ore is mined and a Landscape Shovel is linked, the wall is
    /// dug instead.
    /// </summary>
    /// <remarks>
    /// Leave <see cref="ore"/> empty to auto-find an Ore Module in the scene. Subscribe to
    /// <see cref="OreModule.ChunkMined"/> to drive your own HUD — the built-in HUD here is only a
    /// quick fallback, turn it off once you have your own UI.
    /// </remarks>
    [AddComponentMenu("Northwind Labs/Ultimate Procedural Caves/Ore Shovel")]
    public sealed class OreShovel : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The Ore Module that owns the deposits. Leave empty to auto-find the one in your scene.")]
        [SerializeField] private OreModule ore;
        [Tooltip("Where the mining ray comes from (position + direction). Leave empty to use the main camera, or this object if there is no camera.")]
        [SerializeField] private Transform aimOrigin;
        [Tooltip("Optional. When you click on plain rock (no ore in reach), dig the wall with this Landscape Shovel instead, so the same button both mines ore and tunnels. Leave empty to only mine ore.")]
        [SerializeField] private LandscapeShovel terrainShovel;

        [Header("Mining")]
        [Tooltip("How far the player can reach to mine (and to dig through the linked Landscape Shovel), in world metres.")]
        [Min(0.1f)][SerializeField] private float reach = 10f;
        [Tooltip("How close to a deposit your aim must land (on the wall behind it) to mine it, in metres. Bigger = easier to hit small veins; smaller = you must aim precisely.")]
        [Min(0.1f)][SerializeField] private float pickRadius = 1.25f;
        [Tooltip("Which physics layers the aim ray tests. Default is everything.")]
        [SerializeField] private LayerMask mask = ~0;

        [Header("Input")]
        [Tooltip("Let the shovel read the mouse itself.\nON: works out of the box (hold LMB to mine).\nOFF: nothing happens until your own scripts call TryMine().")]
        [SerializeField] private bool useBuiltInInput = true;
        [Tooltip("Keep mining while the button is held.\nON: hold to chip away chunk after chunk.\nOFF: one chunk per click.")]
        [SerializeField] private bool continuous = true;
        [Tooltip("Time between chunks while the button is held, in seconds.\nHigher = slower, more deliberate mining.\nLower = faster chipping.")]
        [Min(0.02f)][SerializeField] private float mineInterval = 0.18f;

        [Header("Collected HUD")]
        [Tooltip("Show the 'Collected x1 …' pop-ups when you mine.\nOFF: mine silently and drive your own UI from the OreModule.ChunkMined event.")]
        [SerializeField] private bool showCollectedToasts = true;
        [Tooltip("Show a small centre-screen crosshair that lights up when you are aiming at minable ore.")]
        [SerializeField] private bool showCrosshair = true;
        [Tooltip("Show the control hints in the top-left corner while playing.")]
        [SerializeField] private bool showInstructions = true;
        [Tooltip("How long each 'Collected …' message stays fully visible before it fades, in seconds.")]
        [Min(0.1f)][SerializeField] private float toastHold = 1.5f;
        [Tooltip("How long each message takes to fade out after its hold time, in seconds.")]
        [Min(0.05f)][SerializeField] private float toastFade = 0.6f;
        [Tooltip("Repeated pickups of the same resource within this many seconds stack into one 'x2, x3…' line.")]
        [Min(0f)][SerializeField] private float toastMergeWindow = 1.25f;

        /// <summary>
        /// Zero at start, so the first press can mine at once; it is only advanced after something
        /// was mined or dug.
        /// </summary>
        private float _nextMineTime;
        /// <summary>
        /// Written by UpdateAimHasOre in Update and read by DrawCrosshair in OnGUI.
        /// </summary>
        private bool _aimHasOre;
        /// <summary>
        /// Tracked apart from the ore field, so a module swapped in through the setter or a scene
        /// search can be unsubscribed from the old one first.
        /// </summary>
        private OreModule _boundOre;
        /// <summary>
        /// Ordered oldest to newest; only the last entry can absorb a repeat pickup.
        /// </summary>
        private readonly List<Toast> _toasts = new List<Toast>();
        private GUIStyle _toastStyle;
        private GUIStyle _hudStyle;

        /// <summary>
        /// A class rather than a struct, so changing the entry fetched in OnChunkMined updates the
        /// one stored in the list.
        /// </summary>
        private sealed class Toast
        {
            public string name;
            public int count;
            public float shownAt;
        }

        public OreModule Ore
        {
            get
            {
                // Searches the scene only while nothing is assigned; the found module is cached in
                // the field. Until one exists, the search repeats on every access, including the
                // per-frame Bind.
                if (ore == null) ore = FindAnyObjectByType<OreModule>();
                return ore;
            }
            set => ore = value;
        }

        private void OnEnable() => Bind();

        private void OnDisable() => Unbind();

        private void Update()
        {
            // Rebinding every frame picks up a module assigned or created after OnEnable; when
            // nothing changed it returns immediately.
            Bind();
            // Runs before the input check, so pop-ups from TryMine calls made by other scripts
            // still expire when built-in input is off.
            PruneToasts();

            if (!useBuiltInInput) return;

            UpdateAimHasOre();

            // With continuous mining, a chunk at t=1.00 blocks the next until 1.18. In
            // single-click mode the interval is 0 and the press edge limits it to one per click. A
            // frame where both ore and terrain miss leaves the timer untouched.
            if (Time.time < _nextMineTime) return;
            if (!IsMineActive()) return;

            // Try the ore first; if nothing mineable is in reach and a Landscape Shovel is linked,
            // dig the wall instead — one button covers both, so you never have to re-aim.
            if (TryMine(out _) || TryDigTerrain())
                _nextMineTime = Time.time + (continuous ? mineInterval : 0f);
        }

        /// <summary>
        /// Raycasts from the aim origin (camera by default) and mines the deposit nearest to the
        /// hit point within <see cref="pickRadius"/>, if one exists. Returns true (and gives back
        /// the mined deposit via <paramref name="mined"/>) on a hit.
        /// </summary>
        public bool TryMine(out OreDeposit mined)
        {
            // Cleared first, so every false return leaves the out value at its default.
            mined = default;
            OreModule o = Ore;
            if (o == null) return false;

            Ray ray = GetAimRay();
            // Trigger volumes are ignored, so they cannot block the ray; a miss within reach ends
            // the attempt without asking the module.
            if (!Physics.Raycast(ray, out RaycastHit hit, reach, mask, QueryTriggerInteraction.Ignore))
                return false;

            // Which deposit is chosen within pickRadius is left to the module; its second out
            // value is discarded.
            return o.MineAt(hit.point, pickRadius, out mined, out _);
        }

        /// <summary>Fire-and-forget convenience overload for UI buttons / input actions.</summary>
        public bool Mine() => TryMine(out _);

        /// <summary>
        /// Falls back to digging the wall with the linked Landscape Shovel when ore mining missed.
        /// Returns true if a carve landed (so the caller can start its mining cooldown).
        /// </summary>
        private bool TryDigTerrain()
        {
            // Short-circuits, so Dig is only called when a shovel is linked.
            return terrainShovel != null && terrainShovel.Dig();
        }

        /// <summary>
        /// Per-frame "is there mineable ore under the crosshair?" probe that drives the aiming
        /// crosshair colour, independent of whether the mine button was just pressed.
        /// </summary>
        private void UpdateAimHasOre()
        {
            _aimHasOre = false;
            OreModule o = Ore;
            if (o == null) return;

            if (!Physics.Raycast(GetAimRay(), out RaycastHit hit, reach, mask, QueryTriggerInteraction.Ignore))
                return;

            // Compares squared distances to skip a square root. With pickRadius 1.25 the limit is
            // 1.5625, so a deposit 1.2 m from the hit (1.44) lights the crosshair.
            if (o.TryGetNearest(hit.point, out OreDeposit nearest))
                _aimHasOre = (nearest.position - hit.point).sqrMagnitude <= pickRadius * pickRadius;
        }

        private Ray GetAimRay()
        {
            // Aim source order: explicit origin, then the main camera, then this object's own
            // forward.
            if (aimOrigin != null)
                return new Ray(aimOrigin.position, aimOrigin.forward);

            Camera cam = Camera.main;
            if (cam != null)
                return new Ray(cam.transform.position, cam.transform.forward);

            return new Ray(transform.position, transform.forward);
        }

        private bool IsMineActive()
        {
            // Continuous mode uses the held state; single mode uses the press edge, so one click
            // yields one attempt.
            return continuous ? IsButtonHeld(left: true) : IsButtonPressed(left: true);
        }

        private static bool IsButtonHeld(bool left)
        {
            Mouse m = Mouse.current;
            if (m == null) return false;
            return left ? m.leftButton.isPressed : m.rightButton.isPressed;
        }

        private static bool IsButtonPressed(bool left)
        {
            Mouse m = Mouse.current;
            if (m == null) return false;
            return left ? m.leftButton.wasPressedThisFrame : m.rightButton.wasPressedThisFrame;
        }

        private void Bind()
        {
            OreModule o = Ore;
            // Also returns when both are null, so repeated calls while no module exists do
            // nothing.
            if (o == _boundOre) return;

            // Detaching before attaching keeps exactly one handler on one module at a time, so no
            // pickup is counted twice.
            Unbind();
            if (o != null)
            {
                o.ChunkMined += OnChunkMined;
                _boundOre = o;
            }
        }

        private void Unbind()
        {
            if (_boundOre != null) _boundOre.ChunkMined -= OnChunkMined;
            _boundOre = null;
        }

        private void OnChunkMined(OreDeposit deposit)
        {
            if (!showCollectedToasts) return;

            // Pickups are grouped by display name, so different tags sharing a resourceName stack
            // into one line.
            string name = ResolveName(deposit.tag);

            if (_toasts.Count > 0)
            {
                Toast last = _toasts[_toasts.Count - 1];
                // With a 1.25 s window, Iron at 10.0 then Iron at 11.0 gives "x2" and restarts the
                // hold from 11.0. Iron at 12.5 is 1.5 s later and starts a new line. Any other
                // resource in between also breaks the stack.
                if (last.name == name && Time.time - last.shownAt <= toastMergeWindow)
                {
                    last.count++;
                    last.shownAt = Time.time;
                    return;
                }
            }

            _toasts.Add(new Toast { name = name, count = 1, shownAt = Time.time });
        }

        private string ResolveName(string tag)
        {
            // Reads the field rather than the property, so resolving a name never triggers a scene
            // search.
            OreModule o = ore;
            if (o != null && o.oreProfiles != null)
            {
                for (int i = 0; i < o.oreProfiles.Count; i++)
                {
                    OreProfile p = o.oreProfiles[i];
                    // The first profile with a matching tag and a non-empty name wins.
                    if (p != null && p.tag == tag && !string.IsNullOrEmpty(p.resourceName))
                        return p.resourceName;
                }
            }
            // Falls back to the raw tag, or to "Ore" when the tag is empty.
            return string.IsNullOrEmpty(tag) ? "Ore" : tag;
        }

        private void PruneToasts()
        {
            // Total lifetime of a pop-up; the defaults give 1.5 + 0.6 = 2.1 s after the last
            // pickup.
            float keep = toastHold + toastFade;
            // Walks backwards so RemoveAt does not shift entries that are still unchecked.
            for (int i = _toasts.Count - 1; i >= 0; i--)
            {
                if (Time.time - _toasts[i].shownAt > keep) _toasts.RemoveAt(i);
            }
        }

        private void OnGUI()
        {
            // Styles are built here rather than in Awake because GUI.skin can only be used inside
            // OnGUI.
            EnsureStyles();
            DrawCrosshair();
            DrawToasts();
            DrawInstructions();
        }

        private void EnsureStyles()
        {
            if (_toastStyle == null)
            {
                _toastStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 24,
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold,
                    wordWrap = false
                };
            }

            if (_hudStyle == null)
            {
                _hudStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 20,
                    alignment = TextAnchor.UpperLeft,
                    wordWrap = false
                };
                _hudStyle.normal.textColor = Color.white;
            }
        }

        private void DrawCrosshair()
        {
            if (!showCrosshair) return;

            float cx = Screen.width * 0.5f;
            float cy = Screen.height * 0.5f;
            Color c = _aimHasOre ? new Color(1f, 0.85f, 0.25f, 0.95f) : new Color(1f, 1f, 1f, 0.6f);
            float size = _aimHasOre ? 9f : 6f;

            Color prev = GUI.color;
            GUI.color = c;
            // Two 2-pixel bars centred on screen; with ore under the aim each arm grows from 12 to
            // 18 pixels long.
            GUI.DrawTexture(new Rect(cx - size, cy - 1f, size * 2f, 2f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(cx - 1f, cy - size, 2f, size * 2f), Texture2D.whiteTexture);
            GUI.color = prev;
        }

        private void DrawToasts()
        {
            if (!showCollectedToasts || _toasts.Count == 0) return;

            float cx = Screen.width * 0.5f;
            float baseY = Screen.height * 0.62f;
            Color prev = GUI.color;

            for (int i = 0; i < _toasts.Count; i++)
            {
                Toast t = _toasts[i];
                float age = Time.time - t.shownAt;
                // Fully opaque during the hold, then linear fade: with hold 1.5 and fade 0.6, age
                // 1.8 gives 1 - 0.3/0.6 = 0.5.
                float alpha = age <= toastHold ? 1f : Mathf.Clamp01(1f - (age - toastHold) / toastFade);

                // The newest line sits at baseY and older lines stack upward 34 pixels apiece.
                int yIndex = _toasts.Count - 1 - i;
                float y = baseY - yIndex * 34f;

                string text = t.count > 1 ? $"Collected x{t.count} {t.name}" : $"Collected {t.name}";

                // A black copy offset by 2 pixels is drawn first as a drop shadow. The shared
                // style's colour is then switched for the visible text on top.
                _toastStyle.normal.textColor = new Color(0f, 0f, 0f, alpha);
                GUI.Label(new Rect(cx - 230f + 2f, y + 2f, 460f, 34f), text, _toastStyle);

                _toastStyle.normal.textColor = new Color(1f, 0.92f, 0.55f, alpha);
                GUI.Label(new Rect(cx - 230f, y, 460f, 34f), text, _toastStyle);
            }

            GUI.color = prev;
        }

        private void DrawInstructions()
        {
            if (!showInstructions) return;
            GUIContent content = new GUIContent("Controls\nLMB - Mine ore / Dig\nRMB - Build\nMouse Wheel - Brush Size\nDouble Space - Fly\nF - Headlamp");
            // Height is measured at the same 360-pixel width used for drawing, so every line of
            // the hint fits.
            float h = _hudStyle.CalcHeight(content, 360f);
            GUI.Label(new Rect(10f, 10f, 360f, h), content, _hudStyle);
        }
    }
}
