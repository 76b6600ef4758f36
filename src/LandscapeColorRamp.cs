using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Landscape coloring: in Height Gradient mode the gradient is baked into a 1D ramp texture and
    /// assigned to the material's <c>ramp</c>, together with the world height (<c>boundsY</c>) and the
    /// slope weight (<c>normalOffsetWeight</c>). Texture Layers mode leaves the ramp alone so the
    /// material's own textures stay in effect.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("Sample Studio/Ultimate Procedural Caves/Landscape Color Ramp")]
    public sealed class LandscapeColorRamp : MonoBehaviour
    {
        [Tooltip("How the terrain surface is coloured.\n" +
                 "Height Gradient (the default): procedural rock colour straight from a gradient — " +
                 "looks good out of the box with no textures needed.\n" +
                 "Texture Layers: real albedo textures blended by height (assign your own rock textures " +
                 "on the material).")]
        public LandscapeColoringMode mode = LandscapeColoringMode.HeightGradient;

        [Tooltip("The material this drives — normally the same one the terrain renders with.")]
        public Material material;

        [Tooltip("The colour ramp used in Height Gradient mode. Left edge = bottom of the world (valleys), right edge = top (peaks).")]
        public Gradient gradient;

        [Tooltip("How much slope shifts the colour, adding variety to cliffs.\nHigher = slopes stand out more strongly.\nLower (0) = colour follows pure height only.")]
        public float normalOffsetWeight = 0.2f;

        [Tooltip("The mesh generator used to read the world's height range. Filled in automatically.")]
        public MarchingCubesMeshGenerator meshGenerator;

        private const int TextureResolution = 64;

        // Resolved once rather than on every Update().
        private static readonly int RampId  = Shader.PropertyToID("ramp");
        private static readonly int BoundsYId = Shader.PropertyToID("boundsY");
        private static readonly int NormalOffsetWeightId = Shader.PropertyToID("normalOffsetWeight");

        private Texture2D _texture;

        /// <summary>
        /// Runs in edit mode too because of ExecuteAlways, so the default gradient appears as soon
        /// as the component is added.
        /// </summary>
        void OnEnable()
        {
            if (meshGenerator == null) meshGenerator = GetComponent<MarchingCubesMeshGenerator>();
            EnsureDefaultGradient();
        }

        void Update()
        {
            // Re-applied every frame so that inspector edits to the gradient, weight or generator
            // show up at once; this rebakes the ramp each time.
            Apply();
        }

        public void Apply()
        {
            if (material == null) return;
            if (meshGenerator == null) meshGenerator = GetComponent<MarchingCubesMeshGenerator>();

            // With no generator the height falls back to 20 world units; otherwise chunk size
            // times vertical chunk count, e.g. 10 × 4 = 40.
            float worldHeight = meshGenerator != null ? meshGenerator.BoundsSize * meshGenerator.NumChunks.y : 20f;

            // HeightGradient path: the gradient bakes into the 1D ramp texture the shader
            // samples. Texture Layers leaves "ramp" unassigned so the material's own textures
            // stay in effect.
            if (mode == LandscapeColoringMode.HeightGradient && material.HasProperty(RampId))
            {
                EnsureTexture();
                BakeGradient();
                material.SetTexture(RampId, _texture);
            }

            // Height and slope weight are pushed in both modes, since the shader may use them for
            // texture blending as well.
            if (material.HasProperty(BoundsYId))
                material.SetFloat(BoundsYId, worldHeight);

            if (material.HasProperty(NormalOffsetWeightId))
                material.SetFloat(NormalOffsetWeightId, normalOffsetWeight);
        }

        private void EnsureTexture()
        {
            // Rebuilt when lost, for example after a domain reload, or when the resolution
            // constant no longer matches the existing texture.
            if (_texture == null || _texture.width != TextureResolution)
            {
                _texture = new Texture2D(TextureResolution, 1, TextureFormat.RGBA32, false)
                {
                    name = "Landscape Height Ramp",
                    wrapMode = TextureWrapMode.Clamp,
                };
            }
        }

        private void BakeGradient()
        {
            // With no gradient the texture keeps its previous or blank pixels.
            if (gradient == null) return;
            var pixels = new Color[TextureResolution];
            for (int i = 0; i < TextureResolution; i++)
            {
                // Divides by 63, not 64, so the first pixel samples the gradient at 0 and the last
                // at exactly 1.
                Color c = gradient.Evaluate(i / (float)(TextureResolution - 1));
                // Alpha is forced to 1 so gradient alpha keys never make the terrain colour
                // translucent.
                c.a = 1f;
                pixels[i] = c;
            }
            _texture.SetPixels(pixels);
            _texture.Apply();
        }

        // When the gradient field is missing or in its default flat-white state, replace it with a
        // natural stone ramp: dark grey stone at the bottom rising to lighter rock at the peaks.
        private void EnsureDefaultGradient()
        {
            // Fewer than two colour keys, or exactly two white keys (Unity's new-gradient state),
            // counts as unset; any other custom gradient is kept.
            bool isDefault = gradient == null || gradient.colorKeys == null || gradient.colorKeys.Length < 2;
            if (!isDefault && gradient.colorKeys.Length == 2)
            {
                var a = gradient.colorKeys[0].color;
                var b = gradient.colorKeys[1].color;
                if (a == Color.white && b == Color.white) isDefault = true;
            }
            if (!isDefault) return;

            var d = new Gradient();
            d.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.07f, 0.07f, 0.09f), 0.0f), // dark stone
                    new GradientColorKey(new Color(0.16f, 0.15f, 0.17f), 0.30f),
                    new GradientColorKey(new Color(0.30f, 0.28f, 0.27f), 0.60f),
                    new GradientColorKey(new Color(0.46f, 0.43f, 0.40f), 0.82f),
                    new GradientColorKey(new Color(0.62f, 0.60f, 0.58f), 1.0f), // light peak rock
                },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) }
            );
            gradient = d;
        }
    }
}
