using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// A shovel/pickaxe for the player: dig out - and build back up - the procedural
    /// landscape. Attach to the player (or a tool held in hand) and aim the player camera
    /// (or the hand) at a wall.
    ///
    /// Dig: raycast forward from <c>digOrigin</c> (the camera or a tool at hand),
    /// find the first surface within <c>reach</c>, and call
    /// <c>ProceduralWorldGenerator.Dig(point, radius)</c> at that exact point with the brush
    /// <c>radius</c>. So a bigger radius carves a bigger hole.
    ///
    /// Build: do the same, but call <c>ProceduralWorldGenerator.Fill(point, radius)</c>
    /// instead, which raises terrain back up.
    ///
    /// Options:
    ///   * built-in input on/off (<c>useBuiltInInput</c>): just works out of the box
    ///     (LMB dig, RMB build, wheel resize) or stays silent while you call Dig()/Build()
    ///   * dig with left mouse on/off (<c>digWithLeftMouse</c>): turn off when another tool
    ///     (Ore Shovel) owns the left button, so a click doesn't both mine and build
    ///   * continuous hold-to-edit on/off (<c>continuous</c>) or per-click edits
    ///   * build into open air (<c>buildInAir</c> + <c>airBuildDistance</c>): aim at empty
    ///     space to raise new ground out in the air in front of you
    ///   * self-clip guard (<c>selfClearance</c>, <c>blockEditUnderSelf</c>): edits borne onto
    ///     your body are blocked so new ground never spawns inside you or against your feet
    ///   * mouse wheel to resize the brush live (<c>minRadius</c>/<c>maxRadius</c>/<c>radiusStep</c>)
    ///   * a runtime event <c>Dug</c> you can hook for SFX / particles
    ///   * an on-screen control hint you can hide (<c>showInstructions</c>)
    /// </summary>
    [AddComponentMenu("BelnoDor/Ultimate Procedural Caves/Landscape Shovel")]
    public sealed class LandscapeShovel : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The landscape this shovel edits. Leave empty to auto-find the one in your scene.")]
        [SerializeField] private ProceduralWorldGenerator landscape;
        [Tooltip("Where the dig aim ray comes from (position + direction). Leave empty to use the main camera, or this object if there is no camera.")]
        [SerializeField] private Transform digOrigin;

        [Header("Dig Settings")]
        [Tooltip("How far in front of the player you can reach to dig or build, in world metres.\nHigher = edit terrain farther away (build ledges/bridges out ahead of you).\nLower = you must stand closer to the surface.")]
        [SerializeField, Min(0.1f)] private float reach = 10f;
        [Tooltip("How big each dig/build is, in world metres. The player can change this live with the mouse wheel.\nHigher = bigger scoops.\nLower = small, precise edits.")]
        [SerializeField, Min(0.05f)] private float radius = 1.5f;
        [Tooltip("Which physics layers count as the landscape for the aim ray. Default is everything.")]
        [SerializeField] private LayerMask digMask = ~0;

        [Header("Reach in Open Air (Build)")]
        [Tooltip("When you aim at empty space (no surface within reach), build new terrain this far in front of you instead, so you can raise platforms and bridges out into the open.\nON: right-click builds ahead of you even with nothing to aim at.\nOFF: building only works where the ray actually hits a surface.")]
        [SerializeField] private bool buildInAir = true;
        [Tooltip("How far in front to place a build when aiming at empty space, in world metres. Clamped between the near safety distance and Reach.")]
        [SerializeField, Min(0.1f)] private float airBuildDistance = 5f;

        [Header("Self-clip Guard")]
        [Tooltip("Extra clearance kept around the player on top of the brush radius, in world metres. Edits closer than (brush radius + this) to your body are blocked so fresh ground never spawns inside you and you cannot clip into what you just built.")]
        [SerializeField, Min(0f)] private float selfClearance = 0.5f;
        [Tooltip("Never let the shovel dig or build in the column straight under your feet, so you can't carve the floor out from under yourself or bury your own footing.\nON: the ground you stand on is protected (recommended).\nOFF: no under-foot protection.")]
        [SerializeField] private bool blockEditUnderSelf = true;

        [Header("Brush Size (Mouse Wheel)")]
        [Tooltip("Smallest brush the mouse wheel can shrink to (world metres).")]
        [SerializeField, Min(0.05f)] private float minRadius = 0.25f;
        [Tooltip("Largest brush the mouse wheel can grow to (world metres).")]
        [SerializeField, Min(0.1f)] private float maxRadius = 8f;
        [Tooltip("How much the brush grows/shrinks per wheel notch, in world metres.\nHigher = resizes in big jumps.\nLower = fine, gradual resizing.")]
        [SerializeField, Min(0.01f)] private float radiusStep = 0.25f;

        [Header("Input")]
        [Tooltip("Let the shovel read the mouse and wheel itself.\nON: works out of the box (LMB dig, RMB build, wheel resize).\nOFF: nothing happens until your own scripts call TryDig()/TryBuild().")]
        [SerializeField] private bool useBuiltInInput = true;
        [Tooltip("Dig on Left Mouse. Turn this OFF when an Ore Shovel owns the left button (it digs the wall itself when you are not aiming at ore) so the two tools don't both carve on the same click. Right-mouse build and mouse-wheel resize keep working either way.")]
        [SerializeField] private bool digWithLeftMouse = true;
        [Tooltip("Keep digging/building while the mouse button is held down.\nON: hold to carve continuously.\nOFF: one edit per click.")]
        [SerializeField] private bool continuous = true;
        [Tooltip("Time between repeated edits while a button is held, in seconds.\nHigher = slower, more deliberate digging.\nLower = faster, more aggressive carving.")]
        [SerializeField, Min(0.02f)] private float digInterval = 0.12f;

        [Header("Brush Preview")]
        [Tooltip("Briefly show a wireframe sphere where you are aiming after you resize the brush.\nON: a handy size preview.\nOFF: no preview.")]
        [SerializeField] private bool showBrushGizmo = true;
        [Tooltip("How long the brush preview stays on screen after the last wheel scroll, in seconds.\nHigher = lingers longer.\n0 = never shows.")]
        [SerializeField, Min(0f)] private float gizmoDuration = 1f;
        [Tooltip("Colour of the brush wireframe preview.")]
        [SerializeField] private Color gizmoColor = new Color(1f, 0.85f, 0.2f, 0.9f);

        [Header("On-screen Help")]
        [Tooltip("Show the control hints and current brush size in the top-left corner while playing.\nON: helpful for demos.\nOFF: a clean screen for your own UI.")]
        [SerializeField] private bool showInstructions = true;

        /// <summary>Fires with the point that was dug or built (for SFX / particles).</summary>
        public event Action<Vector3> Dug;

        /// <summary>The landscape being edited. Auto-found if not assigned.</summary>
        public ProceduralWorldGenerator Landscape
        {
            get
            {
                if (landscape == null) landscape = FindAnyObjectByType<ProceduralWorldGenerator>();
                return landscape;
            }
            set => landscape = value;
        }

        /// <summary>Current brush radius in world metres, clamped to [minRadius, maxRadius]. Drives both dig and build size.</summary>
        public float Radius
        {
            get => radius;
            // Setter clamps to the wheel range; OnValidate keeps minRadius <= maxRadius so the
            // clamp range is valid.
            set => radius = Mathf.Clamp(value, minRadius, maxRadius);
        }

        // GL circle preview rendering
        private static Material _lineMaterial;

        /// <summary>
        /// Clears the static material when play mode starts without a domain reload, so a stale or
        /// destroyed material from the last session is not reused.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _lineMaterial = null;
        }
        private GUIStyle _hudStyle;

        private void OnValidate()
        {
            // Raising maxRadius first keeps the range valid before radius is clamped into it.
            maxRadius = Mathf.Max(maxRadius, minRadius);
            radius = Mathf.Clamp(radius, minRadius, maxRadius);
            // Keeps the open-air distance within reach. TryResolveEditPoint clamps again with the
            // radius-based minimum, because that minimum changes at runtime.
            airBuildDistance = Mathf.Clamp(airBuildDistance, 0.1f, reach);
        }

        private void Update()
        {
            if (!useBuiltInInput) return;
            HandleBrushResize();

            // A failed edit leaves _nextEditTime as it is, so the next frame tries again straight
            // away.
            if (Time.time < _nextEditTime) return;
            // Build first, so holding Right Mouse never also mines when the tools overlap.
            if (IsBuildActive())
            {
                // In click mode the wait is zero; the one-per-click limit comes from
                // wasPressedThisFrame instead.
                if (TryBuild(out _)) _nextEditTime = Time.time + (continuous ? digInterval : 0f);
            }
            else if (digWithLeftMouse && IsDigActive())
            {
                if (TryDig(out _)) _nextEditTime = Time.time + (continuous ? digInterval : 0f);
            }
        }

        // Mouse wheel grows/shrinks the brush within [minRadius, maxRadius] and re-arms
        // the brush preview so you see the new size on the spot.
        private void HandleBrushResize()
        {
            float scroll = ReadScrollSign();
            if (scroll != 0f)
            {
                // One notch of radiusStep 0.25 takes radius 1.5 to 1.75, clamped to [minRadius,
                // maxRadius].
                radius = Mathf.Clamp(radius + scroll * radiusStep, minRadius, maxRadius);
                _gizmoUntil = Time.time + gizmoDuration;
            }

            if (showBrushGizmo && Time.time <= _gizmoUntil)
            {
                // Show the brush where it would land this frame: the aimed surface, or the
                // open-air projected point if enabled, else just ahead of the aim ray.
                if (TryResolveEditPoint(buildInAir, out var p, out _))
                {
                    _brushPoint = p;
                    _brushBlocked = false;
                }
                else
                {
                    var ray = GetDigRay();
                    // When the self-clip guard rejects the aimed point, the sphere is still drawn
                    // at the surface hit or at the open-air distance, in the warning colour.
                    _brushPoint = Physics.Raycast(ray, out var air, reach, digMask, QueryTriggerInteraction.Ignore)
                        ? air.point
                        : ray.origin + ray.direction * Mathf.Clamp(airBuildDistance, MinAirDistance, reach);
                    _brushBlocked = true; // drawn in the warning colour: no edit possible here
                }
                _hasBrushPoint = true;
            }
        }

        private float _nextEditTime;
        private float _gizmoUntil;
        private Vector3 _brushPoint;
        private bool _hasBrushPoint;
        private bool _brushBlocked;
        private CharacterController _selfBody; // the player body this shovel is attached to

        /// <summary>Dig where you aim. Returns true if an edit was made; <paramref name="hit"/> holds the ray hit of the aimed surface.</summary>
        public bool TryDig(out RaycastHit hit)
        {
            return TryEdit(build: false, out hit);
        }

        public bool TryBuild(out RaycastHit hit)
        {
            return TryEdit(build: true, out hit);
        }

        private bool TryEdit(bool build, out RaycastHit hit)
        {
            hit = default;
            var gen = Landscape;
            if (gen == null) return false;

            // A failed resolve, either nothing in range or too close to the body, returns false
            // with no edit and no Dug event.
            if (!TryResolveEditPoint(build, out Vector3 point, out hit)) return false;

            if (build) gen.Fill(point, radius);
            else gen.Dig(point, radius);

            // Fires for both dig and build; in an open-air build, hit stays default and only the
            // point is meaningful.
            Dug?.Invoke(point);
            return true;
        }

        // Resolves the world point an edit would land on, or fails if nothing is in range
        // and open-air building isn't allowed. Applies the self-clip guard.
        private bool TryResolveEditPoint(bool build, out Vector3 point, out RaycastHit hit)
        {
            point = default;
            var ray = GetDigRay();

            if (Physics.Raycast(ray, out hit, reach, digMask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
            }
            else if (build && buildInAir)
            {
                // Nothing ahead within reach: build (raise ground) at a point out in the air, airBuildDistance away (at least MinAirDistance, at most reach).
                float dist = Mathf.Clamp(airBuildDistance, MinAirDistance, reach);
                point = ray.origin + ray.direction * dist;
                // hit stays default; callers that need TryDig's out-hit should know the point is open air.
            }
            else
            {
                return false;
            }

            // Both surface hits and open-air points pass through the self-clip guard.
            return IsPointClearOfSelf(point);
        }

        // Shortest distance from any allowed edit point to the player's body; keeps edits
        // from reshaping ground the player is standing in / has just built.
        private float MinEditDistance => radius + selfClearance;

        // Nearest open-air build point from the eye: the guard measures from the body's skin,
        // so the body's radius is added to keep a pushed-out point clear of it.
        private float MinAirDistance => MinEditDistance + (SelfBody != null ? SelfBody.radius : 0f);

        // The CharacterController on the player this shovel belongs to. Cached once so
        // IsPointClearOfSelf doesn't run a GetComponent on the player every dig/build, and
        // resolved with GetComponentInParent so a shovel attached to an arm/hand child still
        // sees the body's collider.
        private CharacterController SelfBody
        {
            get
            {
                if (_selfBody == null) _selfBody = GetComponentInParent<CharacterController>();
                return _selfBody;
            }
        }

        private bool IsPointClearOfSelf(Vector3 point)
        {
            float minSep = MinEditDistance;

            var body = SelfBody;
            if (body != null)
            {
                // World axis of the controller (it may be tilted, e.g. on a moving platform).
                Vector3 center = body.transform.TransformPoint(body.center);
                Vector3 up = body.transform.up;
                // The CharacterController capsule is a segment of length height - 2*radius swept
                // by radius. For height 2 and radius 0.5, the centres lie 0.5 above and below the
                // centre; this is clamped to 0 for a sphere-shaped capsule.
                float capsuleHalf = Mathf.Max(0f, body.height * 0.5f - body.radius);
                Vector3 capA = center - up * capsuleHalf; // bottom sphere centre
                Vector3 capB = center + up * capsuleHalf; // top sphere centre

                // Distance from the point to the capsule axis segment.
                float dist = DistancePointSegment(point, capA, capB);
                // Subtract the body radius so minSep is "clearance from the skin of the body".
                if (dist - body.radius < minSep) return false;

                // Extra rule: no edits directly under the player's feet, so you can't carve
                // the ground out from under yourself or turn the footing into a wall.
                if (blockEditUnderSelf)
                {
                    // Feet are taken along world Y, not the controller's up, so on a tilted
                    // controller this column test stays vertical.
                    float feet = center.y - body.height * 0.5f;
                    Vector2 horiz = new Vector2(point.x - center.x, point.z - center.z);
                    // Blocks any point below the feet (with a 5 cm tolerance) inside a vertical
                    // cylinder of radius body.radius + minSep around the centre, however deep it
                    // is.
                    if (point.y < feet + 0.05f && horiz.magnitude < body.radius + minSep) return false;
                }
                return true;
            }

            // No CharacterController found: fall back to distance from the aim origin.
            return (point - GetDigRay().origin).sqrMagnitude >= minSep * minSep;
        }

        private static float DistancePointSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            // When the segment has degenerated to a point (a spherical capsule), this avoids
            // dividing by zero.
            if (len2 < 1e-6f) return Vector3.Distance(p, a);
            // t is clamped to the segment, so points beyond either end measure to the nearest end
            // cap centre.
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return Vector3.Distance(p, a + ab * t);
        }

        /// <summary>Public alias for TryDig() with no out param (for UnityEvents / simple binding).</summary>
        public bool Dig() { return TryDig(out _); }

        /// <summary>Public alias for TryBuild() with no out param.</summary>
        public bool Build() { return TryBuild(out _); }

        Ray GetDigRay()
        {
            if (digOrigin != null) return new Ray(digOrigin.position, digOrigin.forward);

            var cam = Camera.main;
            if (cam != null) return new Ray(cam.transform.position, cam.transform.forward);

            return new Ray(transform.position, transform.forward);
        }

        // With continuous editing you get a steady stream while you hold the button; without
        // it you get one edit per click.
        private bool IsDigActive() => continuous ? IsButtonHeld(left: true) : IsButtonPressed(left: true);
        private bool IsBuildActive() => continuous ? IsButtonHeld(left: false) : IsButtonPressed(left: false);

        // New Input System readers (return false when there is no mouse)
        private static bool IsButtonHeld(bool left)
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null) return false;
            return left ? mouse.leftButton.isPressed : mouse.rightButton.isPressed;
        }

        private static bool IsButtonPressed(bool left)
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null) return false;
            return left ? mouse.leftButton.wasPressedThisFrame : mouse.rightButton.wasPressedThisFrame;
        }

        // Mouse wheel gives a per-notch Vector2 (usually +/-120); normalise to -1/0/+1 so the
        // brush grows/shrinks one radiusStep per click regardless of the wheel's raw value.
        private static float ReadScrollSign()
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null) return 0f;
            float y = mouse.scroll.ReadValue().y;
            // Small threshold ignores jitter from trackpad/high-res wheels.
            return Mathf.Abs(y) < 0.01f ? 0f : Mathf.Sign(y);
        }

        private void OnRenderObject()
        {
            if (!showBrushGizmo || !_hasBrushPoint) return;
            // Checks time as well as the flag, because _hasBrushPoint is never cleared and the
            // last point would otherwise keep being drawn.
            if (Time.time > _gizmoUntil) return;

            EnsureLineMaterial();
            _lineMaterial.SetPass(0);
            GL.PushMatrix();
            GL.Begin(GL.LINES);
            GL.Color(_brushBlocked ? new Color(1f, 0.3f, 0.2f, 0.9f) : gizmoColor);

            // The three circles lie on the world axis planes, not the aim direction, so the sphere
            // outline looks the same from any aim.
            DrawCircle(_brushPoint, radius, Vector3.right, Vector3.up);
            DrawCircle(_brushPoint, radius, Vector3.right, Vector3.forward);
            DrawCircle(_brushPoint, radius, Vector3.up, Vector3.forward);

            GL.End();
            GL.PopMatrix();
        }

        private static void DrawCircle(Vector3 centre, float r, Vector3 axisA, Vector3 axisB)
        {
            const int segments = 40;
            Vector3 prev = centre + axisA * r;
            for (int i = 1; i <= segments; i++)
            {
                float a = i / (float)segments * Mathf.PI * 2f;
                Vector3 next = centre + (axisA * Mathf.Cos(a) + axisB * Mathf.Sin(a)) * r;
                GL.Vertex(prev);
                GL.Vertex(next);
                prev = next;
            }
        }

        private static void EnsureLineMaterial()
        {
            if (_lineMaterial != null) return;
            // Hidden/Internal-Colored is built in and suits drawing GL.LINES.
            _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"))
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            // Alpha blending, no culling, no depth write and ZTest Always make the preview visible
            // even through the walls it sits in.
            _lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            _lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            _lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            _lineMaterial.SetInt("_ZWrite", 0);
            _lineMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        }

        private void OnGUI()
        {
            if (!showInstructions) return;

            // The style is built inside OnGUI because GUI.skin can only be read during a GUI call;
            // it is cached after the first build.
            if (_hudStyle == null)
            {
                _hudStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 22,
                    alignment = TextAnchor.UpperLeft,
                    wordWrap = false,
                };
                _hudStyle.normal.textColor = Color.white;
            }

            var content = new GUIContent(
                "Controls\n" +
                "LMB - Dig\n" +
                "RMB - Build\n" +
                "Mouse Wheel - Brush Size\n" +
                "Double Space - Fly\n" +
                "F - Headlamp\n" +
                $"\nBrush radius: {radius:0.0} m"
            );

            // Size the label's height to its measured content (single column), so the help
            // never overlaps itself whatever the font size.
            float width = 360f;
            // The height is measured for the fixed 360 px width, so the label grows with the font
            // size and line count instead of clipping.
            float height = _hudStyle.CalcHeight(content, width);
            GUI.Label(new Rect(10, 10, width, height), content, _hudStyle);
        }
    }
}
