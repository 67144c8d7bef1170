// Stand-in for Unity's physics queries: colliders, rigidbodies and ray, sphere and capsule queries over the scene's active colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Impulse }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public bool isKinematic, useGravity = true;
        /// <summary>
        /// Velocity changes even when isKinematic is set; Unity ignores forces on a kinematic body.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode) => velocity += f / Mathf.Max(mass, 1e-4f);
    }

    // Each collider is a convex volume: queries use its closest point to a position.
    public abstract class Collider : Component
    {
        public bool isTrigger;
        internal abstract Bounds LocalBox();
        // The point of the volume nearest to p (p itself when inside).
        public virtual Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            Bounds b = LocalBox();
            return transform.TransformPoint(b.ClosestPoint(l));
        }
        internal float Distance(Vector3 p) => Vector3.Distance(p, ClosestPoint(p));
        // Distance from the segment a-b to the volume, with the segment parameter where it is smallest (a convex function).
        internal float Distance(Vector3 a, Vector3 b, out float at)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 48; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Distance(Vector3.Lerp(a, b, m1)) <= Distance(Vector3.Lerp(a, b, m2))) hi = m2; else lo = m1;
            }
            at = (lo + hi) * 0.5f;
            float d = Distance(Vector3.Lerp(a, b, at));
            if (Distance(a) <= d) { at = 0f; d = Distance(a); }
            return d;
        }
        // First point along the ray within `skin` of the volume.
        internal bool Cast(Vector3 origin, Vector3 dir, float max, float skin, out RaycastHit hit)
        {
            hit = default;
            Vector3 end = origin + dir * max;
            if (Distance(origin, end, out float at) > skin + 1e-4f) return false;
            float lo = 0f, hi = at;
            if (Distance(origin) > skin)
                for (int i = 0; i < 40; i++) { float m = (lo + hi) * 0.5f; if (Distance(Vector3.Lerp(origin, end, m)) <= skin) hi = m; else lo = m; }
            else hi = 0f;
            Vector3 p = Vector3.Lerp(origin, end, hi);
            Vector3 surface = ClosestPoint(p);
            Vector3 n = p - surface;
            hit = new RaycastHit { point = skin > 0f || n.sqrMagnitude > 1e-8f ? surface : p, distance = hi * max, collider = this,
                normal = n.sqrMagnitude > 1e-8f ? n.normalized : -dir };
            if (skin <= 0f && n.sqrMagnitude <= 1e-8f) hit.normal = Normal(p, dir);
            return true;
        }
        private Vector3 Normal(Vector3 p, Vector3 dir)
        {
            Vector3 back = p - dir * 0.01f;
            Vector3 n = back - ClosestPoint(back);
            return n.sqrMagnitude > 1e-10f ? n.normalized : -dir;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    // Stands in with the box of its mesh's bounds.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds LocalBox() => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBox() => new Bounds(center, Vector3.one * radius * 2f);
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 d = p - c;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        private Vector3 Axis => direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
        internal override Bounds LocalBox()
        {
            Vector3 size = Vector3.one * radius * 2f;
            size[direction] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
            float half = Mathf.Max(0f, height * 0.5f * Mathf.Abs(s[direction]) - r) / Mathf.Max(1e-6f, Mathf.Abs(s[direction]));
            Vector3 a = transform.TransformPoint(center + Axis * half), b = transform.TransformPoint(center - Axis * half);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-10f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            Vector3 q = a + ab * t, d = p - q;
            return d.magnitude <= r ? p : q + d.normalized * r;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal static readonly List<Collider> all = new List<Collider>();

        private static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction q)
        {
            all.RemoveAll(c => c.destroyed);
            bool triggers = q != QueryTriggerInteraction.Ignore; // UseGlobal hits triggers, as queriesHitTriggers is on
            foreach (var c in all.ToArray())
                if ((mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger) && c.gameObject.inScene && c.gameObject.activeInHierarchy)
                    yield return c;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float best = float.MaxValue;
            direction = direction.normalized;
            // Distances beyond 100000 are cut to that length here, unlike Unity, which casts to
            // any length.
            maxDistance = Mathf.Min(maxDistance, 100000f);
            foreach (var c in Live(layerMask, q))
                if (c.Cast(origin, direction, maxDistance, 0f, out var h) && h.distance < best) { best = h.distance; hitInfo = h; }
            return best < float.MaxValue;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask, q).Where(c => c.Distance(position) <= radius).ToArray();
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask, q).Where(c => c.Distance(point0, point1, out _) <= radius).ToArray();

        // Every collider the swept sphere touches, with the distance along the sweep where it first does.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            direction = direction.normalized;
            maxDistance = Mathf.Min(maxDistance, 100000f);
            var hits = new List<RaycastHit>();
            foreach (var c in Live(layerMask, q))
                if (c.Cast(origin, direction, maxDistance, radius, out var h)) hits.Add(h);
            return hits.ToArray();
        }
    }
}
