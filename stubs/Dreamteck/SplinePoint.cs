// Stand-in for the Dreamteck Splines plug-in: a control point of a spline (world position and surface normal).
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;

        public SplinePoint(Vector3 position, Vector3 normal)
        {
            this.position = position;
            this.normal = normal;
        }
    }
}
