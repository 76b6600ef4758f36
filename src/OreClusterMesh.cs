using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Builds one ore deposit's cluster mesh by marching cubes, from the profile's Look fields: a Metal
    /// Vein is a row of overlapping nuggets lying on the surface, the crystal kinds a rocky core studded
    /// with spikes. The pivot sits on the surface and +Y is the deposit's normal; the part below y = 0 is
    /// the root buried in the rock.
    /// </summary>
    public static class OreClusterMesh
    {
        // One primitive of the density field: a sphere (length 0) or a cone from `a` along `dir`.
        private struct Piece
        {
            public Vector3 a, dir;
            public float radius, length;
        }

        public static Mesh Build(OreProfile profile, int seed)
        {
            var rng = new System.Random(seed);
            var pieces = new List<Piece>();
            int count = rng.Next(Mathf.Min(profile.pieceCount.x, profile.pieceCount.y), Mathf.Max(profile.pieceCount.x, profile.pieceCount.y) + 1);
            float spread = Mathf.Max(0.05f, profile.spread);

            if (profile.kind == OreKind.MetalVein)
            {
                // Nuggets along X over the vein length, jittered across the surface and in height.
                float length = Range(rng, profile.pieceLength);
                for (int i = 0; i < Mathf.Max(1, count); i++)
                {
                    float t = count > 1 ? i / (count - 1f) - 0.5f : 0f;
                    var c = new Vector3(t * length, Range(rng, 0f, 0.3f) * spread, Range(rng, -0.5f, 0.5f) * spread);
                    pieces.Add(new Piece { a = c, dir = Vector3.up, radius = Range(rng, profile.pieceThickness) });
                }
            }
            else
            {
                // A flattened rocky core, then spikes from its top fanned away from +Y by tiltJitter.
                pieces.Add(new Piece { a = Vector3.zero, dir = Vector3.up, radius = spread });
                for (int i = 0; i < count; i++)
                {
                    Vector3 fan = SamplingUtility.OnUnitSphere(rng);
                    fan.y = Mathf.Abs(fan.y);
                    Vector3 dir = Vector3.Lerp(Vector3.up, fan, profile.tiltJitter).normalized;
                    Vector3 root = SamplingUtility.InsideUnitCircleXZ(rng) * (spread * 0.6f);
                    pieces.Add(new Piece { a = root, dir = dir, radius = Range(rng, profile.pieceThickness), length = Range(rng, profile.pieceLength) });
                }
            }

            // A cubic grid around every piece, padded so the surface closes inside it.
            Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
            foreach (Piece p in pieces)
            {
                Vector3 tip = p.a + p.dir * p.length;
                min = Vector3.Min(min, Vector3.Min(p.a, tip) - Vector3.one * p.radius);
                max = Vector3.Max(max, Vector3.Max(p.a, tip) + Vector3.one * p.radius);
            }
            int n = Mathf.Clamp(profile.resolution, 10, 48);
            Vector3 size = max - min;
            float cell = Mathf.Max(size.x, size.y, size.z) / (n - 3);
            Vector3 origin = (min + max) * 0.5f - Vector3.one * (cell * (n - 1) * 0.5f);

            var density = new float[n * n * n];
            for (int z = 0; z < n; z++)
                for (int y = 0; y < n; y++)
                    for (int x = 0; x < n; x++)
                        density[x + n * (y + n * z)] = Sample(pieces, profile.kind, origin + new Vector3(x, y, z) * cell);

            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            MarchingCubes.Polygonize(density, n, n, n, origin, cell, vertices, triangles);

            var mesh = new Mesh { name = "OreCluster_" + profile.tag };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // Union of the pieces: the largest "how far inside" over all of them (> 0 is solid).
        private static float Sample(List<Piece> pieces, OreKind kind, Vector3 p)
        {
            float best = float.NegativeInfinity;
            for (int i = 0; i < pieces.Count; i++)
            {
                Piece piece = pieces[i];
                float d;
                if (piece.length <= 0f)
                {
                    Vector3 q = p - piece.a;
                    // The crystal core is squashed to half its height so it reads as a rocky base.
                    if (kind != OreKind.MetalVein && i == 0) q.y *= 2f;
                    d = piece.radius - q.magnitude;
                }
                else
                {
                    // A cone tapering to a point: the radius shrinks linearly along the axis.
                    float t = Mathf.Clamp(Vector3.Dot(p - piece.a, piece.dir), 0f, piece.length);
                    float r = piece.radius * (1f - t / piece.length);
                    d = r - Vector3.Distance(p, piece.a + piece.dir * t);
                }
                best = Mathf.Max(best, d);
            }
            return best;
        }

        private static float Range(System.Random rng, Vector2 range) => Range(rng, range.x, range.y);

        private static float Range(System.Random rng, float a, float b) => Mathf.Lerp(a, b, (float)rng.NextDouble());
    }
}
