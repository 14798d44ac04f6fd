// Stand-in for the Dreamteck Splines plug-in: the spline component. A Catmull-Rom curve through its points in world space;
// a percent runs from 0 at the first point to 1 at the last, each segment taking an equal share.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineComputer : MonoBehaviour
    {
        private SplinePoint[] points;

        public int pointCount
        {
            get { return points == null ? 0 : points.Length; }
        }

        /// <summary>
        /// Replaces the points and rebuilds the SplineUsers on this object that follow this spline.
        /// </summary>
        public void SetPoints(SplinePoint[] newPoints)
        {
            points = (SplinePoint[])newPoints.Clone();
            foreach (SplineUser user in GetComponents<SplineUser>())
            {
                if (user.spline == this)
                {
                    user.Rebuild();
                }
            }
        }

        public SplinePoint[] GetPoints()
        {
            return points == null ? new SplinePoint[0] : (SplinePoint[])points.Clone();
        }

        public SplinePoint GetPoint(int index)
        {
            return points[index];
        }

        public Vector3 EvaluatePosition(double percent)
        {
            int n = pointCount;
            if (n == 0) return Vector3.zero;
            if (n == 1) return points[0].position;
            float t = Segment(percent, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>
        /// The curve's direction of travel at percent (unit length).
        /// </summary>
        internal Vector3 EvaluateDirection(double percent)
        {
            int n = pointCount;
            if (n < 2) return Vector3.forward;
            float t = Segment(percent, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            Vector3 d = 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (3f * p1 - p0 - 3f * p2 + p3) * t * t);
            if (d.sqrMagnitude < 1e-8f) d = p2 - p1;
            return d.normalized;
        }

        /// <summary>
        /// The points' normals, interpolated along the segment.
        /// </summary>
        internal Vector3 EvaluateNormal(double percent)
        {
            int n = pointCount;
            if (n == 0) return Vector3.up;
            if (n == 1) return points[0].normal;
            int i;
            float t;
            Locate(percent, out i, out t);
            Vector3 normal = Vector3.Lerp(points[i].normal, points[i + 1].normal, t);
            return normal.sqrMagnitude < 1e-8f ? Vector3.up : normal.normalized;
        }

        /// <summary>
        /// Percent of the curve's point nearest to point, searched between from and to: a coarse pass of
        /// subdivide samples per segment (times four), then a refining search around the best one.
        /// </summary>
        public double Project(Vector3 point, int subdivide = 4, double from = 0, double to = 1)
        {
            if (pointCount < 2) return 0;
            if (to < from)
            {
                double swap = from;
                from = to;
                to = swap;
            }
            int steps = Mathf.Max(1, (pointCount - 1) * Mathf.Max(1, subdivide) * 4);
            double step = (to - from) / steps;
            double best = from;
            float bestDist = float.MaxValue;
            for (int i = 0; i <= steps; i++)
            {
                double p = from + step * i;
                float d = (EvaluatePosition(p) - point).sqrMagnitude;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = p;
                }
            }
            for (int k = 0; k < 30; k++)
            {
                step *= 0.5;
                double lower = System.Math.Max(from, best - step);
                double upper = System.Math.Min(to, best + step);
                float dl = (EvaluatePosition(lower) - point).sqrMagnitude;
                float du = (EvaluatePosition(upper) - point).sqrMagnitude;
                if (dl < bestDist)
                {
                    bestDist = dl;
                    best = lower;
                }
                if (du < bestDist)
                {
                    bestDist = du;
                    best = upper;
                }
            }
            return best;
        }

        private void Locate(double percent, out int segment, out float t)
        {
            int segments = pointCount - 1;
            double x = System.Math.Min(1.0, System.Math.Max(0.0, percent)) * segments;
            segment = System.Math.Min(segments - 1, (int)System.Math.Floor(x));
            t = (float)(x - segment);
        }

        // The four control points of the segment that percent falls in, and the position within it.
        private float Segment(double percent, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            int i;
            float t;
            Locate(percent, out i, out t);
            p0 = Control(i - 1);
            p1 = points[i].position;
            p2 = points[i + 1].position;
            p3 = Control(i + 2);
            return t;
        }

        // Control point i; past either end the curve is extended straight.
        private Vector3 Control(int i)
        {
            int n = pointCount;
            if (i < 0) return 2f * points[0].position - points[1].position;
            if (i >= n) return 2f * points[n - 1].position - points[n - 2].position;
            return points[i].position;
        }
    }
}
