using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// Shared raycast / map-rect bookkeeping for the landscape scatter modules: the layer-mask fallback,
    /// the <see cref="MarchingCubesMeshGenerator"/> map-rect/raycast-depth lookup, and the
    /// "cast a ray, keep the closest hit that is on a chunk" loop.
    /// </summary>
    public static class LandscapeScatter
    {
        /// <summary>Resolves an inspector <see cref="LayerMask"/>: an unset mask (<c>value == 0</c>) falls back to
        /// a raycast-everything mask, so an un-customised module still works.</summary>
        public static int ResolveMask(LayerMask mask) => mask.value != 0 ? mask.value : Physics.AllLayers;

        /// <summary>Looks up the landscape's world map rect (XZ extents of the whole generated terrain around
        /// <paramref name="center"/>) and the top height and length of a down-ray spanning it.
        /// Returns false when there's no generator or its chunk size is not positive.</summary>
        public static bool TryGetMapRect(MarchingCubesMeshGenerator gen, Vector3 center, float raycastTopMargin,
            out Vector2 minXZ, out Vector2 maxXZ, out float topY, out float maxRayDist)
        {
            minXZ = default; maxXZ = default; topY = 0f; maxRayDist = 0f;
            // A zero chunk count still passes this check and yields a zero-sized rect.
            if (gen == null || gen.BoundsSize <= 0f) return false;
            Vector3Int N = gen.NumChunks;
            float size = gen.BoundsSize;
            float spanX = N.x * size, spanY = N.y * size, spanZ = N.z * size;
            float halfX = spanX * 0.5f, halfY = spanY * 0.5f, halfZ = spanZ * 0.5f;
            minXZ = new Vector2(center.x - halfX, center.z - halfZ);
            maxXZ = new Vector2(center.x + halfX, center.z + halfZ);
            // The ray starts a margin above the top of the world, e.g. center.y 0, 4 chunks of 10,
            // margin 5 gives topY 25.
            topY = center.y + halfY + raycastTopMargin;
            // The margin is counted twice, once above the top and once below the bottom; with the
            // numbers above the distance is 40 + 10 = 50.
            maxRayDist = spanY + raycastTopMargin * 2f; // a straight down-ray spans the world's vertical extent
            return true;
        }

        /// <summary>"Cast a ray, keep the closest hit that is on a generated <see cref="Chunk"/>". Walks the buffer,
        /// skipping hits whose collider is missing or not within a chunk hierarchy, and returns whether anything
        /// was found; on a hit, <paramref name="hit"/> holds it. The supplied buffer is borrowed, not retained.</summary>
        public static bool TryRaycastChunk(Vector3 origin, Vector3 direction, float maxDistance, int mask,
            RaycastHit[] buffer, out RaycastHit hit)
        {
            hit = default;
            // Hits beyond the buffer length are dropped, so a buffer that is too small can miss
            // the nearest chunk hit.
            int count = Physics.RaycastNonAlloc(origin, direction, buffer, maxDistance, mask,
                QueryTriggerInteraction.Ignore);
            float bestDist = float.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                Collider col = buffer[i].collider;
                // Hits on other geometry, such as placed props, are skipped so that scatter lands
                // only on generated ground.
                if (col == null || col.GetComponentInParent<Chunk>() == null) continue; // not one of our generated chunks
                // RaycastNonAlloc results are not sorted by distance, so every hit has to be
                // compared.
                if (buffer[i].distance < bestDist) { bestDist = buffer[i].distance; hit = buffer[i]; found = true; }
            }
            return found;
        }

        /// <summary>Convenience wrapper: a down ray from <paramref name="topY"/> at (<paramref name="x"/>,
        /// <paramref name="z"/>), up to <paramref name="maxRayDist"/>, to find the terrain surface at a column.</summary>
        public static bool TryRaycastChunkSurface(float x, float z, float topY, float maxRayDist, int mask,
            RaycastHit[] buffer, out RaycastHit hit)
        {
            return TryRaycastChunk(new Vector3(x, topY, z), Vector3.down, maxRayDist, mask, buffer, out hit);
        }
    }
}
