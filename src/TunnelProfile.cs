using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>The cross-section a tunnel is carved with.</summary>
    [CreateAssetMenu(menuName = "BelnoDor/Ultimate Procedural Caves/Tunnel Profile", fileName = "TunnelProfile")]
    public sealed class TunnelProfile : ScriptableObject
    {
        [Tooltip("Shape of the tunnel's cross-section.")]
        public TunnelCrossSection crossSection = TunnelCrossSection.Round;

        private static TunnelProfile _fallback;

        /// <summary>A plain round tunnel used when no profile is assigned.</summary>
        public static TunnelProfile Fallback()
        {
            if (_fallback != null)
                return _fallback;

            _fallback = CreateInstance<TunnelProfile>();
            _fallback.hideFlags = HideFlags.HideAndDontSave;
            _fallback.name = "Round (fallback)";
            return _fallback;
        }

        /// <summary>
        /// Appends the carve spheres of one slice of the tunnel at <paramref name="center"/>. The carving is
        /// only ever spheres, so each cross-section is a pattern of them laid out across the tunnel on the
        /// <paramref name="side"/> / <paramref name="up"/> plane: x = sideways, y = up, z = sphere radius,
        /// all as fractions of the tunnel radius.
        /// </summary>
        public void AppendSlice(List<LandscapeDeformOperation> into, Vector3 center, Vector3 side, Vector3 up,
            float radius, float wallNoise, System.Random rng)
        {
            Vector3[] pattern;
            switch (crossSection)
            {
                // Two side-by-side spheres: as wide as 2.3 radii, 1.4 radii tall.
                case TunnelCrossSection.Ellipse: pattern = Ellipse; break;
                // A row of three along the floor (their bottoms line up) under one round top.
                case TunnelCrossSection.Mine: pattern = Mine; break;
                // A round top over a narrow slot cut below it.
                case TunnelCrossSection.Keyhole: pattern = Keyhole; break;
                case TunnelCrossSection.Organic:
                    // Fresh lumps for every slice, so the walls never repeat; the first stays near the
                    // middle so the tunnel stays passable.
                    pattern = new Vector3[3];
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        float reach = i == 0 ? 0.15f : 0.45f;
                        pattern[i] = new Vector3(Jitter(rng) * reach, Jitter(rng) * reach,
                            (i == 0 ? 0.75f : 0.5f) + (float)rng.NextDouble() * 0.3f);
                    }
                    break;
                default: pattern = Round; break;
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                Vector3 p = center + side * (pattern[i].x * radius) + up * (pattern[i].y * radius);
                into.Add(CarveSphere(p, pattern[i].z * radius, wallNoise));
            }
        }

        /// <summary>One full-strength carve sphere of the network, with the wall noise as its wobble.</summary>
        internal static LandscapeDeformOperation CarveSphere(Vector3 center, float radius, float wallNoise)
        {
            // A blend a third of the radius wide keeps neighbouring spheres merging into one smooth wall;
            // the 4 m noise pattern is larger than a slice, so the wobble runs along the wall, not per sphere.
            return LandscapeDeformOperation.Carve(center, radius, 1f, Mathf.Max(0.3f, radius * 0.33f), wallNoise, 4f);
        }

        static float Jitter(System.Random rng) => (float)rng.NextDouble() * 2f - 1f;

        static readonly Vector3[] Round = { new Vector3(0f, 0f, 1f) };
        static readonly Vector3[] Ellipse = { new Vector3(-0.45f, 0f, 0.7f), new Vector3(0.45f, 0f, 0.7f) };
        static readonly Vector3[] Mine =
        {
            new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f),
            new Vector3(0f, 0.15f, 0.75f),
        };
        static readonly Vector3[] Keyhole =
        {
            new Vector3(0f, 0.35f, 0.65f), new Vector3(0f, -0.3f, 0.3f), new Vector3(0f, -0.7f, 0.3f),
        };
    }
}
