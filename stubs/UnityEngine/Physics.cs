// Stand-in for UnityEngine's physics queries: plain geometry against enabled sphere and box colliders on active objects, with layer masks and world transforms; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// Only point, normal, distance and collider are carried here, while Unity's RaycastHit also
    /// exposes transform, rigidbody, triangleIndex, texture coordinates and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!Hit(ray, out var d, out var n) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
            return true;
        }

        internal abstract bool Hit(Ray ray, out float distance, out Vector3 normal);
        internal abstract bool Overlaps(Vector3 position, float radius);

        internal static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);
        private float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }


        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var c = WorldCenter;
            var r = WorldRadius;
            var oc = ray.origin - c;
            var b = Vector3.Dot(oc, ray.direction);
            var q = oc.sqrMagnitude - r * r;
            var disc = b * b - q;
            if (q <= 0f || b > 0f || disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }

        internal override bool Overlaps(Vector3 position, float r)
        {
            var reach = r + WorldRadius;
            return (position - WorldCenter).sqrMagnitude <= reach * reach;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var toLocal = transform.worldToLocalMatrix;
            var o = toLocal.MultiplyPoint3x4(ray.origin) - center;
            var d = toLocal.MultiplyVector(ray.direction);
            var e = size * 0.5f;
            double near = double.NegativeInfinity, far = double.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(o, i), di = Axis(d, i), ei = Math.Abs(Axis(e, i));
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < -ei || oi > ei) return false;
                    continue;
                }
                double t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                if (t1 > near) { near = t1; axis = i; sign = di > 0 ? -1f : 1f; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (axis < 0 || near <= 0) return false;
            distance = (float)near;
            normal = new Vector3(Row(toLocal, axis, 0), Row(toLocal, axis, 1), Row(toLocal, axis, 2)).normalized * sign;
            return true;
        }

        private static float Row(Matrix4x4 m, int row, int col)
        {
            switch (row * 3 + col)
            {
                case 0: return m.m00;
                case 1: return m.m01;
                case 2: return m.m02;
                case 3: return m.m10;
                case 4: return m.m11;
                case 5: return m.m12;
                case 6: return m.m20;
                case 7: return m.m21;
                default: return m.m22;
            }
        }

        internal override bool Overlaps(Vector3 position, float r)
        {
            var l = transform.worldToLocalMatrix.MultiplyPoint3x4(position) - center;
            var e = size * 0.5f;
            var closest = new Vector3(Clamp(l.x, e.x), Clamp(l.y, e.y), Clamp(l.z, e.z));
            return (transform.localToWorldMatrix.MultiplyPoint3x4(closest + center) - position).sqrMagnitude <= r * r + 1e-9f;
        }

        private static float Clamp(float v, float e) => Mathf.Clamp(v, -Math.Abs(e), Math.Abs(e));
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>
        /// UseGlobal is treated here as hitting triggers. Unity reads Physics.queriesHitTriggers
        /// for UseGlobal instead. That setting is true by default but can be turned off, and this
        /// stub has no such setting.
        /// </summary>
        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>
        /// Results come back sorted nearest first. Unity leaves the order of RaycastAll results
        /// unspecified, so code that relies on this order can pass here and fail in Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Candidates(layerMask, queryTriggerInteraction).Where(c => c.Overlaps(position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            var n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Candidates(layerMask, queryTriggerInteraction).Any(c => c.Overlaps(position, radius));
    }
}
