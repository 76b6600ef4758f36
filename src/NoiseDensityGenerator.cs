using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Solid rock under a surface shaped by fractal noise.</summary>
    public sealed class NoiseDensityGenerator : DensityGenerator
    {
        public override float Sample(Vector3 worldPosition) => throw new NotImplementedException("issue 3");

        public override float SurfaceHeight(float x, float z) => throw new NotImplementedException("issue 3");
    }
}
