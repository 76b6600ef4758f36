using UnityEngine;
using UnityEngine.InputSystem;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Slim first-person controller that only drives its own <see cref="CharacterController"/>.
    /// </summary>
    /// <remarks>
    /// Assign <see cref="cameraTransform"/> (or leave it empty to use a child camera). Attach to the
    /// player root together with a CharacterController. The mouse is captured on the first click
    /// into the game view and released with Esc.
    /// </remarks>
    [RequireComponent(typeof(CharacterController))]
    [AddComponentMenu("Northwind Labs/Ultimate Procedural Caves/Simple First Person Controller")]
    public sealed class SimpleFirstPersonController : MonoBehaviour
    {
        [Header("Look")]
        [Tooltip("The camera that tilts up and down. Defaults to a child camera if left empty.")]
        public Transform cameraTransform;

        [Header("Movement")]
        [Tooltip("How fast the player walks, in metres per second.\nHigher = quicker movement.\nLower = slower, more careful pace.")]
        [Min(0f)] public float moveSpeed = 6f;
        [Tooltip("How much faster the player moves while holding Sprint (Left Shift).\nHigher = a bigger sprint boost.\n1 = sprint does nothing.")]
        [Min(1f)] public float sprintMultiplier = 1.7f;
        [Tooltip("How high the player jumps, in metres.\nHigher = bigger jumps.\n0 = can't jump.")]
        [Min(0f)] public float jumpHeight = 1.3f;
        [Tooltip("Downward pull on the player (negative number).\nMore negative = falls faster, jumps feel snappier.\nCloser to 0 = floaty, moon-like jumps.")]
        public float gravity = -22f;
        [Tooltip("Up/down speed while flying (Space = up, Left Ctrl = down), in m/s.\nHigher = climb/descend faster.\n0 = match the normal walking speed.")]
        [Min(0f)] public float flyVerticalSpeed = 0f;

        [Tooltip("How fast the view turns with the mouse.\nHigher = quicker, twitchier aiming.\nLower = slower, steadier aiming.")]
        [Min(0f)] public float mouseSensitivity = 2f;
        [Tooltip("How far you can look up or down, in degrees.\nHigher = look almost straight up/down.\nLower = a more limited vertical view.")]
        [Range(45f, 90f)] public float pitchClamp = 85f;
        [Tooltip("Capture and hide the mouse cursor for classic FPS mouse-look.\nON: the cursor is captured when you click the game view and released with Esc.\nOFF: the cursor stays free.")]
        public bool lockCursor = true;

        [Header("Flight")]
        [Tooltip("Allow free-fly mode by double-tapping Jump (Space); double-tap again to land.\nWhile flying: Space rises, Left Ctrl descends, WASD moves around. Handy for inspecting caves.")]
        public bool enableFlyToggle = true;
        [Tooltip("How quickly the two Space taps must come to count as a double-tap, in seconds.\nHigher = more forgiving (easier to trigger by accident).\nLower = requires a faster double-tap.")]
        [Min(0.05f)] public float doubleTapWindow = 0.3f;

        [Header("Anti-Bury")]
        [Tooltip("If solid ground ever appears inside the player (e.g. you build terrain under your own feet), lift them back onto the surface instead of trapping them.\nON: never get stuck in fresh ground (recommended).\nOFF: no rescue.")]
        public bool preventBurial = true;
        [Tooltip("Which physics layers count as solid ground for the anti-bury rescue. Default: everything.")]
        public LayerMask burialMask = ~0;
        [Tooltip("Largest distance the anti-bury rescue may lift the player upward in a single frame, in metres (on top of the player's own height). Keep it a little above your biggest build brush so a big scoop built under your feet can always push you clear.")]
        [Min(0f)] public float maxUnburyLift = 12f;

        private CharacterController _controller;
        private float _pitch;
        private float _verticalVelocity;
        private float _lastJumpTapTime = -10f;
        private bool _flying;
        /// <summary>
        /// Fixed buffer for the non-allocating overlap; if more than 8 colliders overlap, the extra
        /// ones are dropped.
        /// </summary>
        private readonly Collider[] _burialHits = new Collider[8];

        public bool IsFlying => _flying;

        private void Awake()
        {
            _controller = GetComponent<CharacterController>();
            if (cameraTransform == null)
            {
                Camera cam = GetComponentInChildren<Camera>();
                if (cam != null) cameraTransform = cam.transform;
            }
        }

        private void Start()
        {
            if (lockCursor && Application.isPlaying)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        private void Update()
        {
            TryAcquirePointerLock();

            // With capture on, the view only turns while the cursor is locked.
            if (!lockCursor || CursorCaptured)
                Look(ReadLook());
            bool jumpPressed = ReadJump();
            bool toggledFlight = HandleFlightToggle(jumpPressed);
            // Suppress the single jump if this Space press is what started/ended flight.
            Move(ReadMove(), ReadSprint(), jump: jumpPressed && !toggledFlight);

            if (WantsCursorRelease())
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Toggles free-fly on a double-tap of Jump. Returns true when this press toggled flight.
        /// </summary>
        private bool HandleFlightToggle(bool jumpPressed)
        {
            if (!enableFlyToggle || !jumpPressed) return false;

            if (Time.time - _lastJumpTapTime <= doubleTapWindow)
            {
                _flying = !_flying;
                _verticalVelocity = 0f;
                // The next tap is then seen as a first tap, so three quick taps toggle only once.
                _lastJumpTapTime = -10f; // require a fresh double-tap for the next toggle
                return true;
            }

            _lastJumpTapTime = Time.time;
            return false;
        }

        private void LateUpdate()
        {
            // Checked after this frame's movement so the player is never left inside solid ground.
            if (preventBurial && !_flying && _controller != null)
                UnburyIfNeeded();
        }

        /// <summary>
        /// If the player's capsule is overlapping solid ground, lift them straight up in small
        /// steps until they are clear.
        /// </summary>
        private void UnburyIfNeeded()
        {
            Vector3 centre = transform.TransformPoint(_controller.center);
            if (!IsBuriedInTerrain(centre)) return;

            // Step is half the radius with a 5 cm floor; with radius 0.5 it is 0.25 m, so a 2 m
            // tall player is tried at most 56 times within 2 + 12 m.
            float step = Mathf.Max(0.05f, _controller.radius * 0.5f);
            float lifted = 0f;
            float maxLift = _controller.height + Mathf.Max(0f, maxUnburyLift);

            // A CharacterController overrides direct position writes while enabled, so it is
            // turned off during the lift.
            _controller.enabled = false;
            while (lifted < maxLift)
            {
                transform.position += Vector3.up * step;
                lifted += step;

                centre = transform.TransformPoint(_controller.center);
                if (!IsBuriedInTerrain(centre)) break;
            }
            _controller.enabled = true;

            // Clears the fall speed so the player does not drop back into the ground.
            _verticalVelocity = 0f;
        }

        private bool IsBuriedInTerrain(Vector3 centre)
        {
            // Capsule is 80% of the radius with 5 cm shaved off the ends, so just touching the
            // floor or a wall does not count as buried.
            float radius = Mathf.Max(0.05f, _controller.radius * 0.8f);
            float half = Mathf.Max(0f, _controller.height * 0.5f - _controller.radius - 0.05f);
            Vector3 a = centre - Vector3.up * half;
            Vector3 b = centre + Vector3.up * half;

            int count = Physics.OverlapCapsuleNonAlloc(a, b, radius, _burialHits, burialMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                Collider c = _burialHits[i];
                if (c == null) continue;
                // The player's own colliders are skipped so the body does not report itself as
                // buried.
                if (c.transform == transform || c.transform.IsChildOf(transform)) continue;
                // Nor does what is set to pass through it, such as a bulb it just threw.
                if (Physics.GetIgnoreCollision(c, _controller)) continue;
                return true;
            }
            return false;
        }

        /// <summary>Turns the body left/right and tilts the camera up/down.</summary>
        private void Look(Vector2 look)
        {
            transform.Rotate(Vector3.up, look.x, Space.Self);

            if (cameraTransform != null)
            {
                // Mouse up gives a positive y, and a negative X pitch looks up, so y is
                // subtracted.
                _pitch = Mathf.Clamp(_pitch - look.y, -pitchClamp, pitchClamp);
                cameraTransform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
            }
        }

        /// <summary>Flies freely while flying; otherwise walks on the ground, jumps, and falls under gravity while still steering in the air.</summary>
        private void Move(Vector2 input, bool sprint, bool jump)
        {
            float speed = moveSpeed * (sprint ? sprintMultiplier : 1f);
            Vector3 flat = transform.right * input.x + transform.forward * input.y;
            // Clamping stops diagonal input from being about 1.41 times faster than straight
            // input.
            flat = Vector3.ClampMagnitude(flat, 1f) * speed;

            if (_flying)
            {
                // A flyVerticalSpeed of 0 means climbing matches walking speed, including the
                // sprint boost.
                float vertSpeed = flyVerticalSpeed > 0f ? flyVerticalSpeed : speed;
                float vert = ReadFlyVertical();
                flat.y += vert * vertSpeed;
                _verticalVelocity = 0f;
                _controller.Move(flat * Time.deltaTime);
                return;
            }

            if (_controller.isGrounded)
            {
                _verticalVelocity = -2f; // keeps the controller glued to slopes and steps
                // v = sqrt(2gh); with h 1.3 and g -22, about 7.56 m/s reaches 1.3 m.
                if (jump) _verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
            }
            else
            {
                _verticalVelocity += gravity * Time.deltaTime;
            }

            flat.y = _verticalVelocity;
            _controller.Move(flat * Time.deltaTime);
        }

        private bool CursorCaptured => Cursor.lockState == CursorLockMode.Locked;

        /// <summary>
        /// Click into the game view to capture the cursor (standard FPS behaviour). Esc releases.
        /// </summary>
        private void TryAcquirePointerLock()
        {
            if (!lockCursor || !Application.isPlaying || Cursor.lockState == CursorLockMode.Locked) return;
            if (!WantsPointerLock()) return;

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        /// <summary>True on the frame the player clicks with either mouse button.</summary>
        private bool WantsPointerLock()
        {
            Mouse m = Mouse.current;
            return m != null && (m.leftButton.wasPressedThisFrame || m.rightButton.wasPressedThisFrame);
        }

        private Vector2 ReadMove()
        {
            Keyboard k = Keyboard.current;
            if (k == null) return Vector2.zero;

            float x = (k.dKey.isPressed ? 1f : 0f) - (k.aKey.isPressed ? 1f : 0f);
            float y = (k.wKey.isPressed ? 1f : 0f) - (k.sKey.isPressed ? 1f : 0f);
            return new Vector2(x, y);
        }

        private Vector2 ReadLook()
        {
            Mouse m = Mouse.current;
            if (m == null) return Vector2.zero;

            // Scale the per-frame pixel delta into a sensitivity the user can feel.
            return m.delta.ReadValue() * (mouseSensitivity * 0.05f);
        }

        private bool ReadSprint()
        {
            Keyboard k = Keyboard.current;
            return k != null && k.leftShiftKey.isPressed;
        }

        private bool ReadJump()
        {
            Keyboard k = Keyboard.current;
            return k != null && k.spaceKey.wasPressedThisFrame;
        }

        /// <summary>Signed vertical input while flying: Space = +1 (up), Left Ctrl = -1 (down).</summary>
        private float ReadFlyVertical()
        {
            Keyboard k = Keyboard.current;
            if (k == null) return 0f;

            float up = k.spaceKey.isPressed ? 1f : 0f;
            float down = (k.leftCtrlKey.isPressed || k.rightCtrlKey.isPressed) ? 1f : 0f;
            return up - down;
        }

        private bool WantsCursorRelease()
        {
            Keyboard k = Keyboard.current;
            return k != null && k.escapeKey.wasPressedThisFrame;
        }
    }
}
