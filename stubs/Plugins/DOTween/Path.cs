// 替身：DOTween 的路径与路径补间（stand-in for DG.Tweening.Plugins.Core.PathCore.Path and path tweens）
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>A path through waypoints (Linear, Catmull-Rom or cubic Bézier), sampled into a polyline
    /// that is walked at constant speed.</summary>
    public class Path
    {
        public PathType type;
        public int subdivisionsXSegment;
        public Vector3[] wps;
        public Color gizmoColor = new Color(1f, 1f, 1f, 0.7f);
        /// <summary>Length of the path through <see cref="wps"/> alone.</summary>
        public float length;

        internal Vector3[] points;     // sampled polyline
        internal float[] cumulative;   // arc length at each sampled point

        public Path(PathType type, Vector3[] waypoints, int subdivisionsXSegment, Color? gizmoColor = null)
        {
            this.type = type;
            this.subdivisionsXSegment = Math.Max(1, subdivisionsXSegment);
            wps = waypoints == null ? new Vector3[0] : (Vector3[])waypoints.Clone();
            if (gizmoColor.HasValue) this.gizmoColor = gizmoColor.Value;
            Build(wps);
        }

        /// <summary>The same path started from <paramref name="start"/> (a tween's start position); relative
        /// waypoints are offsets from it.</summary>
        internal Path From(Vector3 start, bool relative)
        {
            var full = new Vector3[wps.Length + 1];
            full[0] = start;
            for (int i = 0; i < wps.Length; i++)
                full[i + 1] = relative ? new Vector3(wps[i].x + start.x, wps[i].y + start.y, wps[i].z + start.z) : wps[i];
            var p = (Path)MemberwiseClone();
            p.Build(full);
            return p;
        }

        void Build(Vector3[] src)
        {
            var list = new List<Vector3>();
            if (src.Length > 0) list.Add(src[0]);
            int n = subdivisionsXSegment;
            if (type == PathType.CubicBezier)
            {
                // After the first point, waypoints come in threes: end point, control near the previous point,
                // control near the end point.
                int i = 1;
                for (; i + 2 < src.Length; i += 3)
                {
                    Vector3 p0 = list[list.Count - 1], p3 = src[i], c1 = src[i + 1], c2 = src[i + 2];
                    for (int k = 1; k <= n; k++) list.Add(Bezier(p0, c1, c2, p3, k / (float)n));
                }
                // Leftover points that do not form a full group are joined in straight lines.
                for (; i < src.Length; i++) list.Add(src[i]);
            }
            else if (type == PathType.CatmullRom && src.Length > 2)
            {
                for (int i = 0; i < src.Length - 1; i++)
                {
                    Vector3 p1 = src[i], p2 = src[i + 1];
                    Vector3 p0 = i > 0 ? src[i - 1] : Mirror(p1, p2);
                    Vector3 p3 = i + 2 < src.Length ? src[i + 2] : Mirror(p2, p1);
                    for (int k = 1; k <= n; k++) list.Add(CatmullRom(p0, p1, p2, p3, k / (float)n));
                }
            }
            else
            {
                for (int i = 1; i < src.Length; i++) list.Add(src[i]);
            }
            points = list.ToArray();
            cumulative = new float[points.Length];
            for (int i = 1; i < points.Length; i++) cumulative[i] = cumulative[i - 1] + Dist(points[i - 1], points[i]);
            length = points.Length > 0 ? cumulative[points.Length - 1] : 0f;
        }

        /// <summary>Point at a fraction of the path's length (0 = start, 1 = end).</summary>
        public Vector3 GetPoint(float perc, bool convertToConstantPerc = false)
        {
            // The convertToConstantPerc argument is ignored: the point is always found by arc
            // length, so equal steps of perc give equal distances. In DOTween, passing false gives
            // the raw position on the path, which does not move at constant speed.
            if (points.Length == 0) return new Vector3(0f, 0f, 0f);
            if (points.Length == 1 || length <= 0f) return points[0];
            if (perc <= 0f) return points[0];
            if (perc >= 1f) return points[points.Length - 1];
            float d = perc * length;
            int lo = 0, hi = points.Length - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (cumulative[mid] <= d) lo = mid; else hi = mid; }
            float seg = cumulative[hi] - cumulative[lo];
            float f = seg > 0f ? (d - cumulative[lo]) / seg : 0f;
            Vector3 a = points[lo], b = points[hi];
            return new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
        }

        internal Vector3 EndPoint => points.Length > 0 ? points[points.Length - 1] : new Vector3(0f, 0f, 0f);

        static float Dist(Vector3 a, Vector3 b)
        {
            float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
            return MathF.Sqrt(x * x + y * y + z * z);
        }

        static Vector3 Mirror(Vector3 p, Vector3 q) => new Vector3(2f * p.x - q.x, 2f * p.y - q.y, 2f * p.z - q.z);

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            float F(float a, float b, float c, float d) =>
                0.5f * (2f * b + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (-a + 3f * b - 3f * c + d) * t3);
            return new Vector3(F(p0.x, p1.x, p2.x, p3.x), F(p0.y, p1.y, p2.y, p3.y), F(p0.z, p1.z, p2.z, p3.z));
        }

        static Vector3 Bezier(Vector3 p0, Vector3 c1, Vector3 c2, Vector3 p3, float t)
        {
            float u = 1f - t, a = u * u * u, b = 3f * u * u * t, c = 3f * u * t * t, d = t * t * t;
            return new Vector3(a * p0.x + b * c1.x + c * c2.x + d * p3.x,
                               a * p0.y + b * c1.y + c * c2.y + d * p3.y,
                               a * p0.z + b * c1.z + c * c2.z + d * p3.z);
        }
    }
}

namespace DG.Tweening
{
    /// <summary>Moves a transform (world or local position) along a path, starting from where it stands.</summary>
    internal sealed class PathTweener : Tweener
    {
        readonly Transform transform;
        readonly Path source;
        readonly bool local;
        internal PathMode pathMode;
        Path path;

        internal PathTweener(Transform transform, Path source, float duration, bool local)
        {
            this.transform = transform; this.source = source; this.local = local; this.duration = duration;
            target = transform;
        }

        Vector3 Position
        {
            get => local ? transform.localPosition : transform.position;
            set { if (local) transform.localPosition = value; else transform.position = value; }
        }

        protected internal override bool Startup()
        {
            if (path == null) path = source.From(Position, isRelative);
            if (isSpeedBased)
            {
                float speed = duration;
                duration = speed > 0f ? path.length / speed : 0f;
            }
            return true;
        }

        internal override void SetFrom(bool relative)
        {
            // A FROM path tween plays the path backwards: jump to its end now.
            if (startupDone) return;
            isRelative = relative;
            path = source.From(Position, relative);
            isBackwardsPath = true;
            Position = path.EndPoint;
        }

        bool isBackwardsPath;

        internal override void ApplyValue(float e, int increments)
        {
            Vector3 p = path.GetPoint(isBackwardsPath ? 1f - e : e);
            if (increments > 0)
            {
                Vector3 s = path.GetPoint(0f), end = path.EndPoint;
                p = new Vector3(p.x + (end.x - s.x) * increments, p.y + (end.y - s.y) * increments, p.z + (end.z - s.z) * increments);
            }
            Position = p;
        }
    }
}
