using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Marching-cubes polygonizer shared by the terrain chunks and the ore cluster meshes.
    /// Density &gt; 0 is solid, the surface is at 0; triangles face the air, so the engine's one-sided
    /// mesh colliders are hit from inside a cave.
    /// </summary>
    public static class MarchingCubes
    {
        // Cube corner i sits at (i & 1, (i >> 1) & 1, (i >> 2) & 1).
        // The 12 cube edges as corner pairs, the lower corner first.
        static readonly int[,] Edges =
        {
            { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 },   // along x
            { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 },   // along y
            { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 },   // along z
        };

        // The 6 cube faces, corners counter-clockwise seen from outside the cube (-x, +x, -y, +y, -z, +z).
        static readonly int[,] Faces =
        {
            { 0, 4, 6, 2 }, { 1, 3, 7, 5 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 2, 3, 1 }, { 4, 5, 7, 6 },
        };

        /// <summary>Triangle table: for each of the 256 corner cases, the cut edges, three per triangle.</summary>
        static readonly int[][] TriTable = BuildTriTable();

        /// <summary>
        /// Polygonizes a density grid of nx*ny*nz points, indexed [x + nx * (y + ny * z)], at
        /// origin + (x, y, z) * cellSize. Appends to the lists; vertices on shared grid edges are shared,
        /// so a closed surface gives a closed mesh.
        /// </summary>
        public static void Polygonize(float[] density, int nx, int ny, int nz, Vector3 origin, float cellSize,
            List<Vector3> vertices, List<int> triangles)
        {
            // One vertex slot per grid edge (point index * 3 + axis), so neighbouring cubes reuse it.
            var edgeVertex = new int[nx * ny * nz * 3];
            for (int i = 0; i < edgeVertex.Length; i++) edgeVertex[i] = -1;
            var corner = new int[8];

            for (int z = 0; z < nz - 1; z++)
            for (int y = 0; y < ny - 1; y++)
            for (int x = 0; x < nx - 1; x++)
            {
                int cube = 0;
                for (int c = 0; c < 8; c++)
                {
                    corner[c] = (x + (c & 1)) + nx * ((y + ((c >> 1) & 1)) + ny * (z + ((c >> 2) & 1)));
                    if (density[corner[c]] > 0f) cube |= 1 << c;
                }
                int[] tris = TriTable[cube];
                for (int t = 0; t < tris.Length; t++)
                {
                    int e = tris[t];
                    int a = corner[Edges[e, 0]], b = corner[Edges[e, 1]];
                    int key = a * 3 + e / 4;
                    if (edgeVertex[key] < 0)
                    {
                        edgeVertex[key] = vertices.Count;
                        float da = density[a], db = density[b];
                        float u = da / (da - db);   // the two signs differ, so this stays in [0, 1]
                        vertices.Add(origin + Vector3.Lerp(GridPoint(a, nx, ny), GridPoint(b, nx, ny), u) * cellSize);
                    }
                    triangles.Add(edgeVertex[key]);
                }
            }
        }

        static Vector3 GridPoint(int i, int nx, int ny) => new Vector3(i % nx, (i / nx) % ny, i / (nx * ny));

        /// <summary>
        /// Derives the table rather than listing it: on each face, every edge where the solid starts
        /// (walking counter-clockwise) is joined to the next edge where it ends. That separates solid
        /// corners on ambiguous faces, the same way from both cubes sharing the face, so the surface
        /// has no holes; the loops are then fanned with the solid on their back.
        /// </summary>
        static int[][] BuildTriTable()
        {
            var edgeOf = new int[8, 8];
            for (int e = 0; e < 12; e++) { edgeOf[Edges[e, 0], Edges[e, 1]] = e; edgeOf[Edges[e, 1], Edges[e, 0]] = e; }

            var faceMask = new int[12];   // the two faces each edge lies on
            for (int f = 0; f < 6; f++)
            for (int k = 0; k < 4; k++)
                faceMask[edgeOf[Faces[f, k], Faces[f, (k + 1) % 4]]] |= 1 << f;

            var table = new int[256][];
            var next = new int[12];
            var loop = new List<int>();
            var tris = new List<int>();
            for (int cube = 0; cube < 256; cube++)
            {
                for (int e = 0; e < 12; e++) next[e] = -1;
                for (int f = 0; f < 6; f++)
                for (int k = 0; k < 4; k++)
                {
                    int a = Faces[f, k], b = Faces[f, (k + 1) % 4];
                    if ((cube >> a & 1) != 0 || (cube >> b & 1) == 0) continue;   // not where the solid starts
                    for (int l = k + 1; ; l++)
                    {
                        int c = Faces[f, l % 4], d = Faces[f, (l + 1) % 4];
                        if ((cube >> c & 1) != 0 && (cube >> d & 1) == 0) { next[edgeOf[a, b]] = edgeOf[c, d]; break; }
                    }
                }

                tris.Clear();
                for (int start = 0; start < 12; start++)
                {
                    if (next[start] < 0) continue;
                    loop.Clear();
                    for (int e = start; next[e] >= 0; ) { loop.Add(e); int n = next[e]; next[e] = -1; e = n; }
                    // Fan from the vertex whose diagonals lie least on a cube face: a diagonal on a face
                    // would touch the neighbour cube's surface along a line.
                    int best = 0, bestCount = int.MaxValue;
                    for (int r = 0; r < loop.Count; r++)
                    {
                        int count = 0;
                        for (int i = 2; i + 1 < loop.Count; i++)
                            if ((faceMask[loop[r]] & faceMask[loop[(r + i) % loop.Count]]) != 0) count++;
                        if (count < bestCount) { best = r; bestCount = count; }
                    }
                    for (int i = 1; i + 1 < loop.Count; i++)
                    {
                        tris.Add(loop[best]); tris.Add(loop[(best + i) % loop.Count]); tris.Add(loop[(best + i + 1) % loop.Count]);
                    }
                }
                table[cube] = tris.ToArray();
            }
            return table;
        }
    }
}
