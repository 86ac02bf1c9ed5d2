// 替身：Unity 的 Physics 查询（stand-in for UnityEngine.Physics: Raycast, RaycastAll, BoxCast, OverlapSphere over the scene's colliders）
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static bool queriesHitTriggers = true;
        /// <summary>
        /// Stored only: nothing in this stub reads it, because no simulation runs. In Unity,
        /// gravity is applied each physics step to every non-kinematic Rigidbody that has
        /// useGravity set.
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Enabled colliders on active objects whose layer is in the mask, triggers as asked.</summary>
        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var result = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                result.Add(c);
            }
            return result;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            var ray = new Ray(origin, direction.normalized);
            foreach (Collider c in Candidates(layerMask, query))
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            return hits;
        }

        static bool Closest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits) if (h.distance < hitInfo.distance) hitInfo = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Closest(Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Closest(Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        /// <summary>Every collider the ray hits, one hit each, unsorted (as in Unity).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        /// <summary>
        /// Sweeps an oriented box along direction; the first collider it touches is reported. Colliders the box
        /// overlaps at the start are not reported (as in Unity). Round shapes are swept as their bounding boxes.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return false;
            Vector3 d = direction.normalized;
            var box = new ColliderShape
            {
                kind = ColliderShape.Kind.Box,
                center = center,
                axisX = orientation * Vector3.right,
                axisY = orientation * Vector3.up,
                axisZ = orientation * Vector3.forward,
                halfExtents = Collider.AbsScale(halfExtents),
            };
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (!c.GetShape(out ColliderShape s)) continue;
                if (!ShapeMath.SweepBox(box, d, ShapeMath.AsBox(s), out float t, out Vector3 n) || t > maxDistance) continue;
                if (found && t >= hitInfo.distance) continue;
                found = true;
                // The reported point is the point on the collider nearest to the box centre at the
                // hit distance, not the contact point between the two shapes that Unity reports.
                // For a face-to-face touch, this point can lie away from where the boxes actually
                // meet.
                hitInfo = new RaycastHit(c, ShapeMath.ClosestPoint(s, center + d * t), n, t);
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                if (c.GetShape(out ColliderShape s) && (ShapeMath.ClosestPoint(s, position) - position).sqrMagnitude <= radius * radius)
                    result.Add(c);
            return result.ToArray();
        }
    }

    /// <summary>Ray, closest-point and box-sweep maths on world-space collider shapes.</summary>
    internal static class ShapeMath
    {
        const float Eps = 1e-9f;

        static Vector3 Axis(in ColliderShape s, int i) => i == 0 ? s.axisX : (i == 1 ? s.axisY : s.axisZ);
        static float Half(in ColliderShape s, int i) => i == 0 ? s.halfExtents.x : (i == 1 ? s.halfExtents.y : s.halfExtents.z);

        /// <summary>First entry of the ray (unit direction) into the shape; false when it misses or starts inside.</summary>
        public static bool Ray(in ColliderShape s, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            switch (s.kind)
            {
                case ColliderShape.Kind.Sphere: return RaySphere(s.center, s.radius, o, d, out t, out normal);
                case ColliderShape.Kind.Capsule: return RayCapsule(s, o, d, out t, out normal);
                default: return RayBox(s, o, d, out t, out normal);
            }
        }

        static bool RayBox(in ColliderShape s, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 rel = o - s.center;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = Axis(s, i);
                float e = Half(s, i), oi = Vector3.Dot(rel, a), di = Vector3.Dot(d, a);
                if (Mathf.Abs(di) < Eps)
                {
                    if (Mathf.Abs(oi) > e) return false;
                    continue;
                }
                float t1 = (-e - oi) / di, t2 = (e - oi) / di;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) { tMin = t1; normal = di > 0f ? -a : a; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;   // behind, or the origin is inside the box
            t = tMin;
            return true;
        }

        static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f) return false;            // origin inside
            if (b > 0f) return false;              // pointing away
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            normal = (o + d * t - c).normalized;
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 p0, Vector3 p1, Vector3 p)
        {
            Vector3 u = p1 - p0;
            float len2 = u.sqrMagnitude;
            if (len2 < Eps) return p0;
            return p0 + u * Mathf.Clamp01(Vector3.Dot(p - p0, u) / len2);
        }

        static bool RayCapsule(in ColliderShape s, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            if ((ClosestOnSegment(s.p0, s.p1, o) - o).sqrMagnitude <= s.radius * s.radius) return false;   // inside
            bool found = false;
            if (RaySphere(s.p0, s.radius, o, d, out float ts, out Vector3 ns)) { t = ts; normal = ns; found = true; }
            if (RaySphere(s.p1, s.radius, o, d, out ts, out ns) && (!found || ts < t)) { t = ts; normal = ns; found = true; }
            Vector3 u = s.p1 - s.p0;
            float len = u.magnitude;
            if (len > Eps)
            {
                Vector3 ua = u / len, w = o - s.p0;
                Vector3 dp = d - ua * Vector3.Dot(d, ua), wp = w - ua * Vector3.Dot(w, ua);
                float a = Vector3.Dot(dp, dp), b = 2f * Vector3.Dot(dp, wp), c = Vector3.Dot(wp, wp) - s.radius * s.radius;
                float disc = b * b - 4f * a * c;
                if (a > Eps && disc >= 0f)
                {
                    float tc = (-b - Mathf.Sqrt(disc)) / (2f * a);
                    float along = Vector3.Dot(w + d * tc, ua);
                    if (tc >= 0f && along >= 0f && along <= len && (!found || tc < t))
                    {
                        t = tc;
                        Vector3 p = o + d * tc - s.p0;
                        normal = (p - ua * Vector3.Dot(p, ua)).normalized;
                        found = true;
                    }
                }
            }
            return found;
        }

        public static Vector3 ClosestPoint(in ColliderShape s, Vector3 p)
        {
            switch (s.kind)
            {
                case ColliderShape.Kind.Sphere: return ClosestOnSphere(s.center, s.radius, p);
                case ColliderShape.Kind.Capsule: return ClosestOnSphere(ClosestOnSegment(s.p0, s.p1, p), s.radius, p);
                default:
                    Vector3 rel = p - s.center, result = s.center;
                    for (int i = 0; i < 3; i++)
                    {
                        float e = Half(s, i);
                        result += Axis(s, i) * Mathf.Clamp(Vector3.Dot(rel, Axis(s, i)), -e, e);
                    }
                    return result;
            }
        }

        static Vector3 ClosestOnSphere(Vector3 c, float r, Vector3 p)
        {
            Vector3 v = p - c;
            return v.sqrMagnitude <= r * r ? p : c + v.normalized * r;
        }

        /// <summary>The shape as an oriented box (spheres and capsules by their bounding boxes).</summary>
        public static ColliderShape AsBox(in ColliderShape s)
        {
            switch (s.kind)
            {
                case ColliderShape.Kind.Sphere:
                    return new ColliderShape { kind = ColliderShape.Kind.Box, center = s.center, axisX = Vector3.right, axisY = Vector3.up, axisZ = Vector3.forward, halfExtents = Vector3.one * s.radius };
                case ColliderShape.Kind.Capsule:
                    Vector3 u = s.p1 - s.p0;
                    float len = u.magnitude;
                    Vector3 ua = len > Eps ? u / len : Vector3.up;
                    Vector3 helper = Mathf.Abs(ua.y) < 0.9f ? Vector3.up : Vector3.right;
                    Vector3 ax = Vector3.Cross(helper, ua).normalized, az = Vector3.Cross(ax, ua).normalized;
                    return new ColliderShape { kind = ColliderShape.Kind.Box, center = (s.p0 + s.p1) * 0.5f, axisX = ax, axisY = ua, axisZ = az, halfExtents = new Vector3(s.radius, len * 0.5f + s.radius, s.radius) };
                default:
                    return s;
            }
        }

        /// <summary>
        /// Separating-axis sweep of box a moving along unit direction d against the static box b: the earliest
        /// t ≥ 0 at which they touch, with the surface normal of b facing the motion. False if they never touch
        /// or already overlap at t = 0.
        /// </summary>
        public static bool SweepBox(in ColliderShape a, Vector3 d, in ColliderShape b, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            var axes = new List<Vector3>(15);
            for (int i = 0; i < 3; i++) { axes.Add(Axis(a, i)); axes.Add(Axis(b, i)); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 c = Vector3.Cross(Axis(a, i), Axis(b, j));
                    if (c.sqrMagnitude > 1e-8f) axes.Add(c.normalized);
                }
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 rel = b.center - a.center;
            foreach (Vector3 l in axes)
            {
                float r = 0f;
                for (int i = 0; i < 3; i++)
                    r += Half(a, i) * Mathf.Abs(Vector3.Dot(Axis(a, i), l)) + Half(b, i) * Mathf.Abs(Vector3.Dot(Axis(b, i), l));
                float s0 = Vector3.Dot(rel, l), v = Vector3.Dot(d, l);
                if (Mathf.Abs(v) < Eps)
                {
                    if (Mathf.Abs(s0) > r) return false;
                    continue;
                }
                // |s0 - v t| <= r
                float t1 = (s0 - r) / v, t2 = (s0 + r) / v;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > enter) { enter = t1; normal = v > 0f ? -l : l; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            if (enter < 0f) return false;   // overlapping at the start, or never ahead
            t = enter;
            return true;
        }
    }
}
