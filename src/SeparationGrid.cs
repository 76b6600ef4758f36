/*
 * Spatial hash that tests whether a point lies within a given spacing of any point already added.
 * Add drops each point into the cubic cell holding its floored coordinates. TooClose searches only
 * the block of cells that the spacing can reach.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Hash-grid spacing test; O(1) overlap checks vs O(n) list scans.</summary>
    internal sealed class SeparationGrid
    {
        private readonly Dictionary<long, List<Vector3>> _cells;
        private readonly float _cellSize;

        public SeparationGrid(float cellSize, int capacity = 256)
        {
            // Clamping keeps the cell-index divisions finite when the size is zero or negative.
            _cellSize = Mathf.Max(0.01f, cellSize);
            _cells = new Dictionary<long, List<Vector3>>(capacity);
        }

        public bool TooClose(Vector3 p, float minSpacing)
        {
            float minSq = minSpacing * minSpacing;
            // Cells to search on each side; e.g. spacing 2.5 with cell size 1 gives ceil(2.5) = 3,
            // a 7x7x7 block.
            int ring = Mathf.CeilToInt(minSpacing / _cellSize);
            int cx = Mathf.FloorToInt(p.x / _cellSize);
            int cy = Mathf.FloorToInt(p.y / _cellSize);
            int cz = Mathf.FloorToInt(p.z / _cellSize);
            for (int dx = -ring; dx <= ring; dx++)
                for (int dy = -ring; dy <= ring; dy++)
                    for (int dz = -ring; dz <= ring; dz++)
                    {
                        // A hash collision can merge two cells into one list. That only adds
                        // distance checks, because each point is still tested exactly.
                        if (!_cells.TryGetValue(Key(cx + dx, cy + dy, cz + dz), out var cell)) continue;
                        // The comparison is strict, so a point exactly minSpacing away does not
                        // count as too close.
                        for (int i = 0; i < cell.Count; i++)
                            if ((cell[i] - p).sqrMagnitude < minSq) return true;
                    }
            return false;
        }

        public void Add(Vector3 p)
        {
            long key = Key(Mathf.FloorToInt(p.x / _cellSize), Mathf.FloorToInt(p.y / _cellSize), Mathf.FloorToInt(p.z / _cellSize));
            if (!_cells.TryGetValue(key, out var cell))
            {
                cell = new List<Vector3>(4);
                _cells[key] = cell;
            }
            // The point is stored unconditionally, even if it is a duplicate; spacing is checked
            // only by TooClose.
            cell.Add(p);
        }

        private static long Key(int x, int y, int z)
        {
            // Multiplies each cell coordinate by a large constant and XORs the results into one
            // key.
            return x * 73856093L ^ y * 19349663L ^ z * 83492791L;
        }
    }
}
