// Stand-in for the Unity engine's physics: box, sphere and mesh colliders, rigidbodies that move by
// their velocity each fixed step, Raycast and SphereCast with layer masks, and the
// OnTriggerEnter / OnCollisionEnter messages when a rigidbody's collider starts to overlap another.
// There is no collision response: the scripts move the ball themselves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;

        internal bool Live => !destroyed && gameObject.activeInHierarchy && !gameObject.IsPrefab;
        /// <summary>The point of the collider nearest to p (p itself when inside).</summary>
        internal abstract Vector3 Closest(Vector3 p);
        /// <summary>Nearest entry of the ray, or -1; a ray starting inside does not hit.</summary>
        internal abstract float RayHit(Vector3 o, Vector3 d, float max, out Vector3 normal);
        internal abstract (Vector3 min, Vector3 max) Bounds();

        /// <summary>Whether the box from min to max meets the collider's bounds.</summary>
        internal bool BoundsTouch(Vector3 min, Vector3 max)
        {
            var (bmin, bmax) = Bounds();
            return max.x >= bmin.x && min.x <= bmax.x && max.y >= bmin.y && min.y <= bmax.y && max.z >= bmin.z && min.z <= bmax.z;
        }

        /// <summary>First distance along d at which a sphere of radius r touches the convex shape.</summary>
        internal static float Sweep(Func<Vector3, Vector3> closest, Vector3 o, Vector3 d, float r, float max)
        {
            float F(float t) { Vector3 c = o + d * t; return (closest(c) - c).magnitude - r; }
            if (F(0) <= 0) return -1;
            float a = 0, b = max;
            for (int i = 0; i < 40; i++)
            {
                float m1 = a + (b - a) / 3, m2 = b - (b - a) / 3;
                if (F(m1) < F(m2)) b = m2; else a = m1;
            }
            float tMin = (a + b) / 2;
            if (F(tMin) > 0) return -1;
            float lo = 0, hi = tMin;
            for (int i = 0; i < 30; i++) { float m = (lo + hi) / 2; if (F(m) > 0) lo = m; else hi = m; }
            return hi;
        }

        internal virtual float SphereHit(Vector3 o, Vector3 d, float r, float max, out Vector3 point)
        {
            float t = Sweep(Closest, o, d, r, max);
            point = t >= 0 ? Closest(o + d * t) : Vector3.zero;
            return t;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 LocalClosest(Vector3 l) => new Vector3(
            Mathf.Clamp(l.x, center.x - size.x / 2, center.x + size.x / 2),
            Mathf.Clamp(l.y, center.y - size.y / 2, center.y + size.y / 2),
            Mathf.Clamp(l.z, center.z - size.z / 2, center.z + size.z / 2));

        internal override Vector3 Closest(Vector3 p) => transform.TransformPoint(LocalClosest(transform.InverseTransformPoint(p)));

        internal override float RayHit(Vector3 o, Vector3 d, float max, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformPoint(o + d) - lo;
            if (LocalClosest(lo) == lo) return -1;
            float tNear = 0, tFar = max;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z;
                float ci = i == 0 ? center.x : i == 1 ? center.y : center.z, si = (i == 0 ? size.x : i == 1 ? size.y : size.z) / 2;
                if (Math.Abs(di) < 1e-9f) { if (oi < ci - si || oi > ci + si) return -1; continue; }
                float t1 = (ci - si - oi) / di, t2 = (ci + si - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) { tNear = t1; axis = i; }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) return -1;
            }
            if (axis < 0) return -1;
            Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            normal = transform.TransformDirection(Vector3.Dot(n, ld) > 0 ? -n : n).normalized;
            return tNear;
        }

        internal override (Vector3, Vector3) Bounds()
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = transform.TransformPoint(center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                min = Vector3Min(min, c); max = Vector3Max(max, c);
            }
            return (min, max);
        }

        internal static Vector3 Vector3Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Vector3Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        /// <summary>
        /// The world center is simply the transform's position, and the stub has no center offset.
        /// Unity's SphereCollider adds its center field, transformed into world space.
        /// </summary>
        internal Vector3 WorldCenter => transform.position;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, v = p - c;
            return v.magnitude <= WorldRadius ? p : c + v.normalized * WorldRadius;
        }

        internal override float RayHit(Vector3 o, Vector3 d, float max, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 m = o - WorldCenter;
            float r = WorldRadius, b = Vector3.Dot(m, d), c = m.sqrMagnitude - r * r;
            if (c <= 0) return -1;
            float disc = b * b - c;
            if (b > 0 || disc < 0) return -1;
            float t = -b - (float)Math.Sqrt(disc);
            if (t > max) return -1;
            normal = (o + d * t - WorldCenter).normalized;
            return t;
        }

        internal override (Vector3, Vector3) Bounds()
        {
            Vector3 r = Vector3.one * WorldRadius;
            return (WorldCenter - r, WorldCenter + r);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        Vector3[] tris;
        Vector3 bmin, bmax, cachedPos, cachedScale;
        Quaternion cachedRot;
        Mesh cachedMesh;
        int cachedVersion = -1;

        /// <summary>World-space triangles, three points each, rebuilt when the mesh or transform changes.</summary>
        Vector3[] Triangles()
        {
            if (sharedMesh == null) return Array.Empty<Vector3>();
            Transform t = transform;
            if (tris == null || !ReferenceEquals(cachedMesh, sharedMesh) || cachedVersion != sharedMesh.version || cachedPos != t.position
                || cachedScale != t.lossyScale || !cachedRot.Equals(t.rotation))
            {
                cachedMesh = sharedMesh; cachedVersion = sharedMesh.version;
                cachedPos = t.position; cachedScale = t.lossyScale; cachedRot = t.rotation;
                int[] idx = sharedMesh.triangles;
                Vector3[] v = sharedMesh.vertices;
                tris = new Vector3[idx.Length];
                bmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); bmax = -bmin;
                for (int i = 0; i < idx.Length; i++)
                {
                    tris[i] = t.TransformPoint(v[idx[i]]);
                    bmin = BoxCollider.Vector3Min(bmin, tris[i]); bmax = BoxCollider.Vector3Max(bmax, tris[i]);
                }
            }
            return tris;
        }

        static bool Near(Vector3 a, Vector3 b, Vector3 c, Vector3 min, Vector3 max) =>
            Math.Max(a.x, Math.Max(b.x, c.x)) >= min.x && Math.Min(a.x, Math.Min(b.x, c.x)) <= max.x &&
            Math.Max(a.y, Math.Max(b.y, c.y)) >= min.y && Math.Min(a.y, Math.Min(b.y, c.y)) <= max.y &&
            Math.Max(a.z, Math.Max(b.z, c.z)) >= min.z && Math.Min(a.z, Math.Min(b.z, c.z)) <= max.z;

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3[] t = Triangles();
            Vector3 best = p;
            float bd = float.MaxValue;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 c = ClosestOnTriangle(p, t[i], t[i + 1], t[i + 2]);
                float d = (c - p).sqrMagnitude;
                if (d < bd) { bd = d; best = c; }
            }
            return best;
        }

        internal override float RayHit(Vector3 o, Vector3 d, float max, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3[] t = Triangles();
            float best = -1;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 e1 = t[i + 1] - t[i], e2 = t[i + 2] - t[i], p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                // Triangles here are hit from either side, and the normal is turned to face the
                // ray. By default Unity's queries miss the back faces of mesh colliders unless
                // Physics.queriesHitBackfaces is set.
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = o - t[i];
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) / det, dist = Vector3.Dot(e2, q) / det;
                if (v < 0 || u + v > 1 || dist < 0 || dist > max || (best >= 0 && dist >= best)) continue;
                best = dist;
                normal = Vector3.Cross(e1, e2).normalized;
                if (Vector3.Dot(normal, d) > 0) normal = -normal;
            }
            return best;
        }

        /// <summary>Per triangle: triangles that the sphere already touches at the start are passed over.</summary>
        internal override float SphereHit(Vector3 o, Vector3 d, float r, float max, out Vector3 point)
        {
            point = Vector3.zero;
            Vector3[] t = Triangles();
            Vector3 e = Vector3.one * r, qmin = BoxCollider.Vector3Min(o, o + d * max) - e, qmax = BoxCollider.Vector3Max(o, o + d * max) + e;
            float best = -1;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 a = t[i], b = t[i + 1], c = t[i + 2];
                if (!Near(a, b, c, qmin, qmax)) continue;
                float h = Sweep(p => ClosestOnTriangle(p, a, b, c), o, d, r, best >= 0 ? best : max);
                if (h >= 0 && (best < 0 || h < best)) { best = h; point = ClosestOnTriangle(o + d * h, a, b, c); }
            }
            return best;
        }

        internal override (Vector3, Vector3) Bounds() { Triangles(); return (bmin, bmax); }

        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1 / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// useGravity is never read: the physics step moves a rigidbody only by its velocity.
        /// Unity's Rigidbody accelerates by Physics.gravity each step while useGravity is true.
        /// </summary>
        public bool useGravity = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        /// <summary>The collider that was hit.</summary>
        public Collider other, collider;
        public GameObject gameObject => collider.gameObject;
        public ContactPoint[] contacts;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "spline" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layers) => layers.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Live(int mask) =>
            Engine.components.OfType<Collider>().Where(c => c.Live && (mask & 1 << c.gameObject.layer) != 0).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = -1;
            foreach (Collider c in Live(layerMask))
            {
                float t = c.RayHit(origin, d, maxDistance, out Vector3 n);
                if (t >= 0 && (best < 0 || t < best))
                {
                    best = t;
                    hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                }
            }
            return best >= 0;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = -1;
            // An infinite maxDistance is cut to 1000 in this stub, so nothing farther is found.
            // Unity sweeps without that limit.
            if (float.IsInfinity(maxDistance)) maxDistance = 1000;
            foreach (Collider c in Live(layerMask))
            {
                Vector3 e = Vector3.one * radius, end = origin + d * maxDistance;
                if (!c.BoundsTouch(BoxCollider.Vector3Min(origin, end) - e, BoxCollider.Vector3Max(origin, end) + e)) continue;
                float t = c.SphereHit(origin, d, radius, maxDistance, out Vector3 p);
                if (t >= 0 && (best < 0 || t < best))
                {
                    best = t;
                    Vector3 n = (origin + d * t - p).normalized;
                    hitInfo = new RaycastHit { point = p, normal = n, distance = t, collider = c };
                }
            }
            return best >= 0;
        }

        /// <summary>The physics step: rigidbodies move, then new overlaps of their colliders send messages.</summary>
        internal static void Step()
        {
            var now = new HashSet<(Collider, Collider)>();
            var all = Engine.components.OfType<Collider>().Where(c => c.Live).ToList();
            foreach (Rigidbody rb in Engine.components.OfType<Rigidbody>().Where(r => !r.destroyed && r.gameObject.activeInHierarchy && !r.gameObject.IsPrefab).ToList())
            {
                rb.transform.position += rb.velocity * Time.fixedDeltaTime;
                // Only sphere colliders on a moving rigidbody look for contacts here, and box or
                // mesh colliders on a rigidbody never start one. Unity tests every collider shape
                // that a rigidbody carries.
                foreach (SphereCollider s in rb.GetComponents<SphereCollider>().Where(s => s.Live))
                {
                    Vector3 c = s.WorldCenter;
                    float r = s.WorldRadius;
                    foreach (Collider o in all)
                    {
                        if (o.gameObject == rb.gameObject) continue;
                        if (!o.BoundsTouch(c - Vector3.one * r, c + Vector3.one * r)) continue;
                        Vector3 p = o.Closest(c);
                        if ((p - c).magnitude > r) continue;
                        now.Add((s, o));
                        // Only the Enter messages are ever sent. A pair still overlapping stays in
                        // the set and gets nothing more, and a pair that parts is dropped
                        // silently. Unity also sends OnTriggerStay, OnTriggerExit, OnCollisionStay
                        // and OnCollisionExit.
                        if (!touching.Contains((s, o))) Send(s, o, p, c);
                    }
                }
            }
            touching = now;
        }

        static void Send(Collider a, Collider b, Vector3 point, Vector3 center)
        {
            Vector3 n = (center - point).normalized;
            foreach (var (self, other, normal) in new[] { (a, b, n), (b, a, -n) })
                foreach (MonoBehaviour mb in self.GetComponents<MonoBehaviour>())
                {
                    // Disabled scripts get no message in this stub. Unity sends collision and
                    // trigger messages to disabled MonoBehaviours as well.
                    if (other.destroyed || !mb.enabled) continue;
                    if (a.isTrigger || b.isTrigger) Engine.Call(mb, "OnTriggerEnter", other);
                    else Engine.Call(mb, "OnCollisionEnter", new Collision
                    {
                        other = other, collider = other,
                        contacts = new[] { new ContactPoint { point = point, normal = normal } }
                    });
                }
        }
    }
}
