/*
 * Builds a density field that is positive below a rolling ground surface and negative above it,
 * with the surface height taken from several summed octaves of Perlin noise. Sample compares a
 * point's height with SurfaceHeight at the same x and z.
 */
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Solid rock under a surface shaped by fractal noise.</summary>
    public sealed class NoiseDensityGenerator : DensityGenerator
    {
        [Tooltip("Seed of the surface noise. Same seed = same hills.")]
        [SerializeField] private int seed = 1;

        [Tooltip("Width of the hills, in world metres.\nHigher = broad, rolling ground.\nLower = busy, bumpy ground.")]
        [Min(0.1f)] [SerializeField] private float scale = 40f;

        [Tooltip("Layers of finer noise added on top of the base hills.\nMore = more surface detail, slightly slower to build.")]
        [Range(1, 8)] [SerializeField] private int octaves = 4;

        [Tooltip("How far the surface rises and falls around Ground Level, in world metres.")]
        [Min(0f)] [SerializeField] private float height = 4f;

        [Tooltip("Average height of the ground above this object, in world metres. The world is centred on the object, so a positive value leaves rock below for the caves.")]
        [SerializeField] private float groundLevel = 8f;

        /// <summary>
        /// For example, with the surface at 10, a point at y 7 samples 3 (solid rock) and a point
        /// at y 12 samples -2 (air).
        /// </summary>
        public override float Sample(Vector3 worldPosition) => SurfaceHeight(worldPosition.x, worldPosition.z) - worldPosition.y;

        public override float SurfaceHeight(float x, float z)
        {
            // The seed shifts where in the (endless) noise plane the world sits.
            float ox = (seed * 7919 % 10007) * 0.731f, oz = (seed * 6271 % 10009) * 0.617f;
            // total sums every octave's amplitude so that sum / total can be normalised below.
            float sum = 0f, amplitude = 1f, total = 0f, frequency = 1f / scale;
            for (int o = 0; o < octaves; o++)
            {
                // PerlinNoise gives about 0..1, and the remap to about -1..1 lets hills dip below
                // Ground Level as well as rise above it.
                sum   += (Mathf.PerlinNoise((x + ox) * frequency, (z + oz) * frequency) * 2f - 1f) * amplitude;
                total += amplitude;
                // Each octave adds half the height at twice the detail.
                amplitude *= 0.5f;
                frequency *= 2f;
            }
            // With 4 octaves, total is 1.875, so sum / total stays within about -1..1 and the
            // surface stays within about Height of this object's y plus Ground Level.
            return transform.position.y + groundLevel + height * sum / total;
        }
    }
}
