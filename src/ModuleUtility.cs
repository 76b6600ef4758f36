/*
 * Static helpers that resolve a seed, pick the usable profiles from a list with a fallback, and
 * weight a depth against a band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    internal static class ModuleUtility
    {
        public static int ResolveSeed(int seed)
        {
            // A seed of zero is replaced by the hash of a new GUID, so it is random on each call;
            // any other value is returned unchanged.
            return seed == 0 ? Guid.NewGuid().GetHashCode() : seed;
        }

        public static T[] EffectiveProfiles<T>(List<T> assigned, Func<T> fallback) where T : UnityEngine.Object
        {
            if (assigned != null)
            {
                var filtered = assigned.FindAll(p => p != null);
                if (filtered.Count > 0) return filtered.ToArray();
            }
            // The fallback runs only when the list is null or holds no non-null entries.
            return new[] { fallback() };
        }

        public static float DepthBandFit(float depth01, Vector2 band, float falloff = 0.34f)
        {
            float low = Mathf.Min(band.x, band.y);
            float high = Mathf.Max(band.x, band.y);
            if (depth01 >= low && depth01 <= high) return 1f;
            float distance = depth01 < low ? low - depth01 : depth01 - high;
            // Outside the band, the weight drops linearly; e.g. band (0.2, 0.5), depth 0.67,
            // falloff 0.34 gives 1 - 0.17/0.34 = 0.5.
            return Mathf.Clamp01(1f - distance / Mathf.Max(0.0001f, falloff));
        }
    }
}
