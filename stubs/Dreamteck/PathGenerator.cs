// Stand-in for the Dreamteck Splines plug-in: the path mesh generator. Builds a flat ribbon `size` wide along the spline
// between clipFrom and clipTo, facing the points' normals, into the object's MeshCollider.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class PathGenerator : SplineUser
    {
        public float size = 3f;
        public int samplesPerSegment = 6;

        private Mesh mesh;

        protected override void Build()
        {
            base.Build();
            SplineComputer s = spline;
            if (s == null || s.pointCount < 2)
            {
                mesh = null;
                return;
            }
            double from = System.Math.Max(0.0, System.Math.Min(clipFrom, clipTo));
            double to = System.Math.Min(1.0, System.Math.Max(clipFrom, clipTo));
            int samples = Mathf.Max(2, Mathf.CeilToInt((float)((to - from) * (s.pointCount - 1) * samplesPerSegment)) + 1);

            Vector3[] vertices = new Vector3[samples * 2];
            int[] triangles = new int[(samples - 1) * 6];
            for (int i = 0; i < samples; i++)
            {
                double p = from + (to - from) * i / (samples - 1);
                Vector3 center = s.EvaluatePosition(p);
                Vector3 right = Vector3.Cross(s.EvaluateNormal(p), s.EvaluateDirection(p)).normalized * (size * 0.5f);
                vertices[i * 2] = transform.InverseTransformPoint(center - right);
                vertices[i * 2 + 1] = transform.InverseTransformPoint(center + right);
            }
            // Clockwise seen from the normal's side: left, next left, next right; left, next right, right.
            for (int i = 0; i < samples - 1; i++)
            {
                int l = i * 2;
                triangles[i * 6] = l;
                triangles[i * 6 + 1] = l + 2;
                triangles[i * 6 + 2] = l + 3;
                triangles[i * 6 + 3] = l;
                triangles[i * 6 + 4] = l + 3;
                triangles[i * 6 + 5] = l + 1;
            }
            mesh = new Mesh();
            mesh.name = "path";
            mesh.vertices = vertices;
            mesh.triangles = triangles;
        }

        protected override void PostBuild()
        {
            base.PostBuild();
            MeshCollider meshCollider = GetComponent<MeshCollider>();
            if (meshCollider != null) meshCollider.sharedMesh = mesh;
        }
    }
}
