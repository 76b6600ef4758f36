using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>Hides terrain chunks and ore the player's camera cannot see.</summary>
    [DisallowMultipleComponent]
    public sealed class CaveCullingSystem : MonoBehaviour
    {
        public float viewDistance = 120f;
        public bool cullOutsideView = true;
        public float updateInterval = 0.05f;

        private readonly List<Renderer> _renderers = new List<Renderer>();
        private readonly Plane[] _planes = new Plane[6];
        private float _nextPass;                        // Time.time of the next culling pass

        void Update()
        {
            if (Time.time < _nextPass) return;
            _nextPass = Time.time + updateInterval;
            Camera cam = Camera.main;
            if (cam == null) return;

            CollectRenderers();
            Vector3 eye = cam.transform.position;
            float maxSqr = viewDistance * viewDistance;
            if (cullOutsideView) GeometryUtility.CalculateFrustumPlanes(cam, _planes);
            foreach (Renderer r in _renderers)
            {
                // SqrDistance is 0 inside the bounds, so the chunk the camera stands in is never
                // distance-culled.
                Bounds b = r.bounds;
                r.enabled = b.SqrDistance(eye) <= maxSqr && (!cullOutsideView || GeometryUtility.TestPlanesAABB(_planes, b));
            }
        }

        void OnDisable()
        {
            // Turning culling off draws everything again, so no chunk stays hidden.
            CollectRenderers();
            foreach (Renderer r in _renderers) r.enabled = true;
        }

        void CollectRenderers()
        {
            // Gathered every pass rather than cached: digging rebuilds chunks and mining or
            // regenerating ore replaces the deposit visuals.
            _renderers.Clear();
            foreach (Chunk chunk in GetComponentsInChildren<Chunk>(true))
                if (chunk.TryGetComponent(out MeshRenderer mr)) _renderers.Add(mr);
            OreModule ore = GetComponent<OreModule>();
            Transform oreRoot = ore != null ? ore.VisualRoot : null;
            if (oreRoot != null) _renderers.AddRange(oreRoot.GetComponentsInChildren<Renderer>(true));
        }
    }
}
