/*
 * Spawns a physics prefab just in front of a view transform and launches it on an arc with a
 * random spin. Awake picks the throw origin when none is assigned. When built-in input is on,
 * Update turns a Q press into a TryThrow call. TryThrow checks setup and the cooldown,
 * instantiates the bulb, stops it colliding with the thrower's own colliders, sets its velocity
 * and records the throw time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace UltimateProceduralCaves
{
    [AddComponentMenu("Northwind Labs/Ultimate Procedural Caves/Light Bulb Thrower")]
    public sealed class LightBulbThrower : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Light-bulb prefab to spawn (Rigidbody + Collider + Light).")]
        [SerializeField] private GameObject bulbPrefab;
        [Tooltip("Where the throw starts and which way it goes. Defaults to the main camera.")]
        [SerializeField] private Transform throwOrigin;

        [Header("Throw")]
        [Tooltip("Forward launch speed in m/s.")]
        [Min(0.1f)] [SerializeField] private float throwSpeed = 8f;
        [Tooltip("Upward speed added for the arc, in m/s.")]
        [Min(0f)] [SerializeField] private float throwUpward = 3f;
        [Tooltip("Spawn the bulb this far in front of the throw origin so it does not clip the player.")]
        [Min(0f)] [SerializeField] private float spawnForwardOffset = 0.6f;
        [Tooltip("Minimum time between throws, in seconds. 0 = no limit.")]
        [Min(0f)] [SerializeField] private float throwCooldown = 0.35f;
        [Tooltip("Random spin applied on launch (rad/s). 0 = no spin.")]
        [Min(0f)] [SerializeField] private float spinSpeed = 6f;

        [Header("Input")]
        [Tooltip("Read Q and throw automatically. Off = call TryThrow() from your own scripts.")]
        [SerializeField] private bool useBuiltInInput = true;

        /// <summary>
        /// Starts at negative infinity, so Time.time minus it is infinite and the first throw
        /// always passes the cooldown check.
        /// </summary>
        private float _lastThrowTime = float.NegativeInfinity;

        private void Awake()
        {
            // Prefers a camera under this object, then the main camera; if neither exists the
            // origin stays null and TryThrow returns false.
            if (throwOrigin == null)
            {
                Camera cam = GetComponentInChildren<Camera>();
                if (cam == null) cam = Camera.main;
                if (cam != null) throwOrigin = cam.transform;
            }
        }

        private void Update()
        {
            if (!useBuiltInInput || !ReadThrowPressed()) return;
            TryThrow();
        }

        /// <summary>Spawns and launches a bulb from <see cref="throwOrigin"/>. Returns false if on cooldown or not set up.</summary>
        public bool TryThrow()
        {
            if (bulbPrefab == null || throwOrigin == null) return false;
            // With a 0.35 s cooldown and a throw at t=2.0, a call at 2.2 gives 0.2 < 0.35 and is
            // rejected, while a call at 2.4 passes; a cooldown of 0 skips the check.
            if (throwCooldown > 0f && Time.time - _lastThrowTime < throwCooldown) return false;

            Vector3 dir = throwOrigin.forward;
            Vector3 spawnPos = throwOrigin.position + dir * spawnForwardOffset;
            Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);

            GameObject bulb = Instantiate(bulbPrefab, spawnPos, rot);
            // Runs before velocity is set, because the bulb spawns close to the thrower's
            // colliders and would otherwise hit them at once.
            IgnorePlayerCollisions(bulb);

            if (bulb.TryGetComponent(out Rigidbody rb))
            {
                // Forward speed follows the aim while the lift is always world up, so a level
                // throw with the defaults gives (0, 3, 8) in aim space, about 8.5 m/s.
                rb.linearVelocity = dir * throwSpeed + Vector3.up * throwUpward;
                if (spinSpeed > 0f)
                {
                    // A random unit axis scaled by spinSpeed, so the spin rate is always spinSpeed
                    // and only its axis varies.
                    Vector3 spin = Random.onUnitSphere;
                    rb.angularVelocity = spin * spinSpeed;
                }
            }
            else
            {
                Debug.LogWarning($"Light bulb prefab '{bulbPrefab.name}' has no Rigidbody — it will not fly. Add a Rigidbody to the prefab.", bulb);
            }

            // Recorded even when the prefab lacks a Rigidbody, so the cooldown still applies and
            // the call reports success.
            _lastThrowTime = Time.time;
            return true;
        }

        /// <summary>Stops the bulb from immediately colliding with its own thrower.</summary>
        private void IgnorePlayerCollisions(GameObject bulb)
        {
            Collider[] bulbColliders = bulb.GetComponentsInChildren<Collider>();
            // Skips collecting the thrower's colliders when the bulb has nothing to ignore.
            if (bulbColliders.Length == 0) return;
            Collider[] playerColliders = GetComponentsInChildren<Collider>();
            foreach (Collider b in bulbColliders)
            {
                // Trigger colliders produce no contacts, so only solid pairs need ignoring, on
                // both sides.
                if (b == null || b.isTrigger) continue;
                foreach (Collider p in playerColliders)
                {
                    if (p == null || p.isTrigger) continue;
                    Physics.IgnoreCollision(b, p, true);
                }
            }
        }

        private bool ReadThrowPressed()
        {
            // Uses the press edge, so holding Q throws once; with no keyboard present it reads
            // false.
            return Keyboard.current != null && Keyboard.current.qKey.wasPressedThisFrame;
        }
    }
}
