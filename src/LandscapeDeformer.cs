using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Keeps the landscape's edits (baked by modules, then the player's) and rebuilds what they touch.</summary>
    public sealed class LandscapeDeformer : MonoBehaviour
    {
        public event Action Changed;

        /// <summary>The player's digging, in order; the Procedural World Generator saves and restores it.</summary>
        readonly List<LandscapeDeformOperation> operations = new List<LandscapeDeformOperation>();

        /// <summary>
        /// Module snapshots (cave network, chambers, speleothems); not serialized because the modules
        /// keep their own and push them again.
        /// </summary>
        readonly List<LandscapeDeformOperation> _baked = new List<LandscapeDeformOperation>();

        MarchingCubesMeshGenerator _meshGenerator;

        MarchingCubesMeshGenerator MeshGenerator
            => _meshGenerator != null ? _meshGenerator : (_meshGenerator = GetComponent<MarchingCubesMeshGenerator>());

        public IReadOnlyList<LandscapeDeformOperation> Operations => operations;

        /// <summary>Keep the edit, rebuild only the chunks it reaches, then tell listeners (the save timer).</summary>
        public void AddOperation(LandscapeDeformOperation op)
        {
            operations.Add(op);
            if (MeshGenerator != null) MeshGenerator.RebuildChunksTouchedBy(new[] { op });
            Changed?.Invoke();
        }

        /// <summary>Replace the player's edits without rebuilding: they are loaded before the terrain is built.</summary>
        public void LoadOperations(IReadOnlyList<LandscapeDeformOperation> ops)
        {
            operations.Clear();
            if (ops != null) operations.AddRange(ops);
        }

        public void ClearOperations() => operations.Clear();

        /// <summary>After binding a baked volume, rebuild just the chunks the loaded edits reach.</summary>
        public void ScheduleLoadedOperationsRebuild()
        {
            if (operations.Count > 0 && MeshGenerator != null) MeshGenerator.RebuildChunksTouchedBy(operations);
        }

        /// <summary>Replace the module-baked edits, which apply before the player's.</summary>
        public void SetBakedOperations(IReadOnlyList<LandscapeDeformOperation> ops, bool rebuild)
        {
            _baked.Clear();
            if (ops != null) _baked.AddRange(ops);
            if (rebuild && MeshGenerator != null) MeshGenerator.Generate();
        }

        /// <summary>Allocate the mesher's scratch buffers now, so the first dig doesn't stall on them.</summary>
        public void Prewarm()
        {
            if (MeshGenerator != null) MeshGenerator.Prewarm();
        }

        /// <summary>
        /// Applies the baked edits, then the player's, in order, to a chunk's n³ density grid at
        /// min + (x, y, z) * cell. An edit whose reach misses the chunk is skipped with one box test,
        /// so thousands of baked tunnel spheres cost little per chunk.
        /// </summary>
        internal void ApplyTo(float[] density, int n, Vector3 min, float cell)
        {
            var max = min + Vector3.one * (cell * (n - 1));
            foreach (var list in new[] { _baked, operations })
                for (int i = 0; i < list.Count; i++)
                    if (list[i].Reaches(min, max)) list[i].ApplyTo(density, n, min, cell);
        }
    }
}
