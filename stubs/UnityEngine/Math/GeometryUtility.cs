// 替身：Unity 的 GeometryUtility（stand-in for UnityEngine.GeometryUtility: frustum planes and box tests）
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        // Planes in Unity's order: left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera) =>
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) =>
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);

        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            planes[0] = FromRow(r3 + r0);
            planes[1] = FromRow(r3 - r0);
            planes[2] = FromRow(r3 + r1);
            planes[3] = FromRow(r3 - r1);
            planes[4] = FromRow(r3 + r2);
            planes[5] = FromRow(r3 - r2);
        }

        private static Plane FromRow(Vector4 v)
        {
            var n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            var p = new Plane();
            if (len > 0f) { p.normal = n / len; p.distance = v.w / len; }
            return p;
        }

        // True if the box is inside or crosses every plane (is not fully behind any of them).
    }
}
