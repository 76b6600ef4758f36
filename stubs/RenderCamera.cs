// Stand-in for the Unity engine API (not the engine): Camera, GeometryUtility, Light, RenderSettings and their enums.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Flat = 3 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum FogMode { ExponentialSquared = 3 }

    /// <summary>Renders nothing; gives the view and projection of a perspective camera.</summary>
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f, m_Near = 0.3f, m_Far = 1000f, m_Aspect = 16f / 9f;

        /// <summary>The first enabled camera whose object is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                    if (cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        /// <summary>World to view space; the view looks down its -Z (scale of the transform ignored).</summary>
        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f))
             * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(m_FieldOfView, m_Aspect, m_Near, m_Far);
    }

    public static class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
            => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);

        /// <summary>Left, right, bottom, top, near, far; normals point inside the frustum.</summary>
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            if (planes == null || planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.");
            var r0 = new Vector4(m.m00, m.m01, m.m02, m.m03);
            var r1 = new Vector4(m.m10, m.m11, m.m12, m.m13);
            var r2 = new Vector4(m.m20, m.m21, m.m22, m.m23);
            var r3 = new Vector4(m.m30, m.m31, m.m32, m.m33);
            planes[0] = Make(r3 + r0);
            planes[1] = Make(r3 - r0);
            planes[2] = Make(r3 + r1);
            planes[3] = Make(r3 - r1);
            planes[4] = Make(r3 + r2);
            planes[5] = Make(r3 - r2);
        }

        static Plane Make(Vector4 p)
        {
            var n = new Vector3(p.x, p.y, p.z);
            float len = n.magnitude;
            return len > 0f ? new Plane(n / len, p.w / len) : new Plane(Vector3.up, 0f);
        }

        /// <summary>False only when the box lies wholly outside one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float r = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }

    /// <summary>Lights nothing; keeps its settings.</summary>
    public class Light : Behaviour
    {
        LightType m_Type = LightType.Point;
        float m_Intensity = 1f;
        Color m_Color = Color.white;

        public LightType type { get => m_Type; set => m_Type = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    /// <summary>The scene's lighting settings, with the engine's defaults for a new scene.</summary>
    public static class RenderSettings
    {
        public static bool fog { get; set; } = false;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        /// <summary>The same colour as <see cref="ambientSkyColor"/> (flat ambient).</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Light sun { get; set; }
    }
}
