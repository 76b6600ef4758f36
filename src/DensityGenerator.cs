using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Source of the terrain's scalar field, sampled by the <see cref="MarchingCubesMeshGenerator"/>
    /// at every grid point. Positive values are solid rock, negative values air; the surface is 0.
    /// </summary>
    public abstract class DensityGenerator : MonoBehaviour
    {
        /// <summary>Density at a world position: &gt; 0 rock, &lt; 0 air.</summary>
        public abstract float Sample(Vector3 worldPosition);

        /// <summary>World height of the ground surface at a column (x, z).</summary>
        public abstract float SurfaceHeight(float x, float z);

        // An inspector change here rebuilds the terrain when the generator's Auto Remake After Edit is on.
        void OnValidate()
        {
            var generator = GetComponent<ProceduralWorldGenerator>();
            if (generator != null) generator.RemakeAfterEdit();
        }
    }
}
