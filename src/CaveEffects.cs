using UnityEngine;
using UnityEngine.Rendering;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Makes the caves atmospheric by driving the scene's lighting from the active
    /// <see cref="BiomeProfile"/>: it samples the biome at this object (your player / camera)
    /// and blends the fog, the ambient light and a headlamp toward that biome's values.
    ///
    /// Attach this to your player (or leave the sample origin on the main camera) and the
    /// cave walls pick up the biome's tones and get foggier and darker, while the player's
    /// headlamp follows the biome's light colour.
    ///
    /// You can switch the headlamp off in-game: it listens to the <c>F</c> key (on the new
    /// Input System), so the player can toggle the light at any time. Turn that off too if
    /// you would rather drive the light yourself.
    ///
    /// The lighting is only driven while playing, so add it once per scene.
    /// </summary>
    [AddComponentMenu("BelnoDor/Ultimate Procedural Caves/Cave Effects")]
    public sealed class CaveEffects : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Where the biomes come from. Leave empty to auto-find the Biome Module in the scene.")]
        [SerializeField] private BiomeModule biomes;
        [Tooltip("Where the biome is sampled from (usually the camera). Empty = main camera, then this object.")]
        [SerializeField] private Transform sampleOrigin;
        [Tooltip("Optional headlamp tinted by the biome's Light Color so caves are visible and on-theme. A point or spot light on the player; leave empty to skip light tinting.")]
        [SerializeField] private Light headlamp;
        [Tooltip("Also drive the headlamp's intensity from the biome's Light Intensity. Off = keep the intensity you set on the light, only the colour changes.")]
        public bool driveHeadlampIntensity = false;

        [Header("What to drive")]
        [Tooltip("Blend the scene fog (colour + density) to the biome the player is in.")]
        public bool applyFog = true;
        [Tooltip("Blend the scene ambient light to the biome. Forces the ambient source to Color while playing so it actually shows (Skybox ambient ignores this value).")]
        public bool applyAmbient = true;
        [Tooltip("Tint the headlamp toward the biome's Light Color.")]
        public bool tintHeadlamp = true;

        [Header("Cave visibility")]
        [Tooltip("Adds a constant base light to the caves on top of the biome ambient, so you can dial in how visible the caves are. 0 = pitch black (rely on the headlamp), higher = brighter.")]
        [Range(0f, 2f)] public float caveBrightness = 0.15f;
        [Tooltip("Colour of the extra cave light added by Cave Brightness (usually a cool neutral grey).")]
        public Color caveLightColor = new Color(0.8f, 0.85f, 1f);

        [Header("Headlamp toggle")]
        [Tooltip("Let the player switch the headlamp on/off with a key (F by default).\nON: handy in-game toggle.\nOFF: the light stays in whatever state you set it.")]
        public bool allowHeadlampToggle = true;

        [Header("Blending")]
        [Tooltip("How quickly the fog/ambient/light blend when moving between biomes (higher = snappier).")]
        [Min(0f)] public float blendSpeed = 3f;
        [Tooltip("Scales each biome's fog density, in case the bundled biomes are foggier/clearer than you like. Lower this if the caves feel too foggy.")]
        [Range(0f, 4f)] public float fogMultiplier = 0.35f;
        [Tooltip("Scales the biome ambient colour (0 = black, 1 = the biome's value, >1 = brighter).")]
        [Range(0f, 2f)] public float ambientStrength = 1f;

        public BiomeModule Biomes
        {
            get
            {
                if (biomes == null) biomes = FindAnyObjectByType<BiomeModule>();
                return biomes;
            }
            set => biomes = value;
        }

        private Transform Origin
        {
            get
            {
                if (sampleOrigin != null) return sampleOrigin;
                if (_origin != null) return _origin;
                var cam = Camera.main;
                _origin = cam != null ? cam.transform : transform;
                return _origin;
            }
        }

        private BiomeModule _biomes;
        private Transform _origin;
        private bool _tookOverModuleAmbience;
        private AmbientMode _savedAmbientMode;
        private Color _savedAmbientLight;
        private bool _savedFog;
        private FogMode _savedFogMode;
        private Color _savedFogColor;
        private float _savedFogDensity;
        private Color _baseHeadlampColor;
        private float _baseHeadlampIntensity;
        private bool _stateSaved;

        /// <summary>
        /// Captures the biome module and the scene lighting before any blending, so RestoreState
        /// can put back exactly what was there when this component was switched on.
        /// </summary>
        private void OnEnable()
        {
            // Cached once here; Update falls back to the Biomes property only if this is still
            // null, which saves a scene search every frame once a module exists.
            _biomes = Biomes;
            SaveState();
            // If the Biome Module is also applying ambience, stop it so the two don't fight;
            // restore its behaviour when this component is disabled.
            if (_biomes != null && _biomes.applyAmbience)
            {
                _biomes.applyAmbience = false;
                // Remembered so OnDisable hands ambience back only when this component was the one
                // that turned it off, never when the module had it off already.
                _tookOverModuleAmbience = true;
            }
            if (headlamp != null)
            {
                _baseHeadlampColor = headlamp.color;
                _baseHeadlampIntensity = headlamp.intensity;
            }
        }

        private void OnDisable()
        {
            // Restore runs before handing ambience back, so the module starts again from the
            // original scene lighting and not from the blended cave values.
            RestoreState();
            if (_tookOverModuleAmbience && _biomes != null) _biomes.applyAmbience = true;
            _tookOverModuleAmbience = false;
        }

        private void Update()
        {
            // The toggle runs before the isPlaying check, so it only depends on input and a
            // headlamp being assigned, not on a biome being found.
            if (allowHeadlampToggle && headlamp != null && TogglePressed())
                headlamp.enabled = !headlamp.enabled;

            if (!Application.isPlaying) return;
            var moduleRef = _biomes != null ? _biomes : Biomes;
            if (moduleRef == null) return;
            // A null profile leaves fog, ambient and headlamp exactly as they are, with no blend
            // toward any default.
            var profile = moduleRef.GetBiomeAt(Origin.position);
            if (profile == null) return;

            // Frame-rate independent blend factor. At blendSpeed 3 and 60 fps, k = 1 - e^(-0.05),
            // about 0.049, so roughly 5% of the remaining gap closes each frame and about 95%
            // within one second. A speed of 0 snaps straight to the target.
            float k = blendSpeed > 0f ? 1f - Mathf.Exp(-blendSpeed * Time.deltaTime) : 1f;

            if (applyAmbient)
            {
                // Flat ambient is the only mode that uses ambientLight directly; the original mode
                // is saved and restored on disable.
                if (RenderSettings.ambientMode != AmbientMode.Flat) RenderSettings.ambientMode = AmbientMode.Flat;
                // The cave light is added on top of the biome ambient, so caveBrightness 0.15 with
                // the default grey adds about (0.12, 0.13, 0.15) even where the biome ambient is
                // black.
                Color target = profile.ambientColor * ambientStrength + caveLightColor * caveBrightness;
                RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, target, k);
            }
            // Biomes with zero fog density leave the current fog untouched instead of blending
            // toward no fog, so the previous biome's fog stays in place.
            if (applyFog && profile.fogDensity > 0f)
            {
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, profile.fogColor, k);
                RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity, profile.fogDensity * fogMultiplier, k);
            }
            if (tintHeadlamp && headlamp != null)
            {
                headlamp.color = Color.Lerp(headlamp.color, profile.lightColor, k);
                // When this is off, the intensity set on the light in the editor is kept and only
                // the colour is blended.
                if (driveHeadlampIntensity)
                    headlamp.intensity = Mathf.Lerp(headlamp.intensity, profile.lightIntensity, k);
            }
        }

        // Save the scene's lighting on enable and put it back on disable, so switching
        // these effects off leaves the scene exactly as it was (no lingering cave fog,
        // and the headlamp returns to its original colour/intensity).
        private void SaveState()
        {
            // Guards against a second save overwriting the true originals with values that have
            // already been blended.
            if (_stateSaved) return;
            _savedAmbientMode = RenderSettings.ambientMode;
            _savedAmbientLight = RenderSettings.ambientLight;
            _savedFog = RenderSettings.fog;
            _savedFogMode = RenderSettings.fogMode;
            _savedFogColor = RenderSettings.fogColor;
            _savedFogDensity = RenderSettings.fogDensity;
            _stateSaved = true;
        }

        private void RestoreState()
        {
            if (!_stateSaved) return;
            RenderSettings.ambientMode = _savedAmbientMode;
            RenderSettings.ambientLight = _savedAmbientLight;
            RenderSettings.fog = _savedFog;
            RenderSettings.fogMode = _savedFogMode;
            RenderSettings.fogColor = _savedFogColor;
            RenderSettings.fogDensity = _savedFogDensity;
            if (headlamp != null)
            {
                headlamp.color = _baseHeadlampColor;
                headlamp.intensity = _baseHeadlampIntensity;
            }
            // Cleared so the next OnEnable captures fresh scene values rather than the ones from
            // the previous session.
            _stateSaved = false;
        }

        // New Input System check for the headlamp toggle (F key). If there is no keyboard
        // it simply returns false.
        private static bool TogglePressed()
        {
            return UnityEngine.InputSystem.Keyboard.current != null &&
                   UnityEngine.InputSystem.Keyboard.current.fKey.wasPressedThisFrame;
        }
    }
}
