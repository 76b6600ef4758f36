// Stand-in for the Unity engine API (not the engine): Camera, GeometryUtility, Light, RenderSettings and their enums.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    /// <summary>Renders nothing; gives the view and projection of a perspective camera.</summary>
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f, m_Near = 0.3f, m_Far = 1000f, m_Aspect = 16f / 9f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        int m_CullingMask = -1;
        float m_Depth;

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

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_Near; set => m_Near = value; }
        public float farClipPlane { get => m_Far; set => m_Far = value; }
        public float aspect { get => m_Aspect; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = 16f / 9f;
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>World to view space; the view looks down its -Z (scale of the transform ignored).</summary>
        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f))
             * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(m_FieldOfView, m_Aspect, m_Near, m_Far);

        /// <summary>Ray from the near plane through a viewport point ((0,0) bottom left, (1,1) top right).</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * pos.x - 1f) * tan * m_Aspect, (2f * pos.y - 1f) * tan, 1f);
            Vector3 dir = transform.rotation * local.normalized;
            return new Ray(transform.position + dir * (m_Near / local.normalized.z), dir);
        }

        public Ray ScreenPointToRay(Vector3 pos)
            => ViewportPointToRay(new Vector3(pos.x / Math.Max(1, pixelWidth), pos.y / Math.Max(1, pixelHeight), pos.z));
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
            => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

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
        float m_Intensity = 1f, m_Range = 10f, m_SpotAngle = 30f, m_BounceIntensity = 1f, m_ShadowStrength = 1f;
        Color m_Color = Color.white;
        LightShadows m_Shadows = LightShadows.None;
        int m_CullingMask = -1;

        public LightType type { get => m_Type; set => m_Type = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
        public float bounceIntensity { get => m_BounceIntensity; set => m_BounceIntensity = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
    }

    /// <summary>The scene's lighting settings, with the engine's defaults for a new scene.</summary>
    public static class RenderSettings
    {
        public static bool fog { get; set; } = false;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        /// <summary>The same colour as <see cref="ambientSkyColor"/> (flat ambient).</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Light sun { get; set; }
        public static Material skybox { get; set; }
    }
}
