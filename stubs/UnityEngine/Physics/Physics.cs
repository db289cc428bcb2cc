// Stands in for the Unity engine: colliders, Rigidbody and Physics.Raycast; rays are cast against box and sphere colliders, nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider() { lock (s_All) s_All.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // Distance along the ray (in world units) where it enters the collider, or -1.
        internal virtual float Intersect(Ray ray) { return -1f; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float t = enabled ? Intersect(ray) : -1f;
            hitInfo = t < 0f || t > maxDistance ? new RaycastHit() : new RaycastHit { collider = this, point = ray.GetPoint(t), distance = t };
            return hitInfo.collider != null;
        }

        // Ray-box test in the collider's local space.
        internal static float IntersectBox(Transform t, Vector3 center, Vector3 size, Ray ray)
        {
            Vector3 o = t.InverseTransformPoint(ray.origin) - center;
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = 0f, tMax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < -half || o[i] > half) return -1f; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Intersect(Ray ray) { return IntersectBox(transform, center, size, ray); }

        // The world box around the rotated and scaled collider.
        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override float Intersect(Ray ray)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f) t = -b + Mathf.Sqrt(disc);
            return t < 0f ? -1f : t;
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        /// <summary>
        /// Empty in this stub, so velocity never changes, whereas Unity applies the force to the
        /// body in its physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { }

        public void AddTorque(Vector3 torque, ForceMode mode) { }

        public void Sleep() { }

        public void WakeUp() { }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return Raycast(ray, out RaycastHit hit, maxDistance, layerMask); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        // The nearest enabled collider of an active object on a layer in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Collider[] all;
            lock (Collider.s_All) { Collider.s_All.RemoveAll(c => c == null); all = Collider.s_All.ToArray(); }
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in all)
            {
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                // Unlike Unity, whose Physics.Raycast does not detect a collider containing the
                // ray origin, here a box containing it is hit at distance 0 and a sphere at its
                // exit point.
                float t = c.Intersect(ray);
                if (t < 0f || t > best) continue;
                best = t;
                found = true;
                hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(t), distance = t };
            }
            return found;
        }
    }
}
