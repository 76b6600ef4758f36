/*
 * Draws uniformly distributed points and directions from a caller-supplied System.Random, so the
 * same generator state yields the same samples.
 */
using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    internal static class SamplingUtility
    {
        public static Vector3 InsideUnitCircleXZ(System.Random rng)
        {
            double a = rng.NextDouble() * 2.0 * Mathf.PI;
            // Taking the square root of the radius spreads points evenly by area instead of
            // bunching them near the centre.
            double r = Math.Sqrt(rng.NextDouble());
            return new Vector3((float)(Math.Cos(a) * r), 0f, (float)(Math.Sin(a) * r));
        }

        public static Vector3 OnUnitSphere(System.Random rng)
        {
            double z = rng.NextDouble() * 2.0 - 1.0;
            double a = rng.NextDouble() * 2.0 * Mathf.PI;
            double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
            return new Vector3((float)(r * Math.Cos(a)), (float)z, (float)(r * Math.Sin(a)));
        }

        public static Vector3 InsideUnitSphere(System.Random rng)
        {
            // The cube root of the radius spreads points evenly through the volume.
            return OnUnitSphere(rng) * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
        }
    }
}
