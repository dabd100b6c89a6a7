// Stand-in for the engine (UnityEngine): physics over world-space boxes. Each collider is the box that holds
// it (from its transform); queries hit triggers, as the engine's default, and skip the "Ignore Raycast" layer
// when no mask is given. A single cast ignores colliders it starts inside; SphereCastAll gives those at
// distance 0. Bodies are CharacterControllers: each fixed step, a trigger overlapping one sends
// OnTriggerEnter/Stay/Exit to both objects, and a solid collider coming into touch with one sends
// OnCollisionEnter to both.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collision
    {
        internal Collider other;
        public GameObject gameObject { get { return other.gameObject; } }
        public Transform transform { get { return other.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world-space box that holds the collider.</summary>
        public Bounds bounds { get { return Box(); } }

        internal virtual Bounds Box() { return Physics.WorldBox(transform, new Bounds(Vector3.zero, Vector3.one)); }

    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds Box() { return Physics.WorldBox(transform, new Bounds(center, size)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds Box() { return Physics.WorldBox(transform, new Bounds(center, Vector3.one * radius * 2f)); }
    }

    public class CharacterController : Collider
    {
        float fallSpeed;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>An upright capsule's box: it turns with nothing, and grows with the object's scale.</summary>
        internal override Bounds Box()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            return new Bounds(transform.TransformPoint(center), new Vector3(r, Mathf.Max(height * Mathf.Abs(s.y) / 2f, r), r) * 2f);
        }

        /// <summary>Moves by the motion, one axis at a time (up/down first), stopping against each solid box
        /// it would enter (not its own, nor those it is already in), so it slides along walls and stands on
        /// the ground.</summary>
        public void Move(Vector3 motion)
        {
            // Returns nothing, where the engine's Move returns CollisionFlags for the sides it
            // touched.
            for (int axis = 1; axis < 4; axis++)
            {
                int a = axis % 3;
                if (motion[a] == 0f) continue;
                Bounds self = bounds;
                float d = Mathf.Abs(motion[a]), sign = Mathf.Sign(motion[a]);
                foreach (Collider c in Physics.Colliders())
                {
                    if (c.isTrigger || c.transform.IsChildOf(transform)) continue;
                    Bounds b = c.bounds;
                    b.extents += self.extents;
                    bool across = true;
                    for (int k = 0; k < 3; k++)
                        if (k != a && Mathf.Abs(self.center[k] - b.center[k]) >= b.extents[k] - Physics.Skin) across = false;
                    if (!across) continue;
                    float gap = sign > 0f ? b.min[a] - self.center[a] : self.center[a] - b.max[a];
                    if (gap >= -Physics.Skin && gap < d) d = Mathf.Max(0f, gap);
                }
                Vector3 step = Vector3.zero;
                step[a] = d * sign;
                transform.position += step;
                if (a == 1 && sign < 0f && d < Mathf.Abs(motion[a])) fallSpeed = 0f;
            }
        }

        /// <summary>Moves at the speed along the ground, falling under gravity.</summary>
        public void SimpleMove(Vector3 speed)
        {
            // Returns nothing, where the engine's SimpleMove returns whether the controller is
            // grounded; both drop speed.y.
            fallSpeed += Physics.Gravity * Time.deltaTime;
            Move(new Vector3(speed.x, 0f, speed.z) * Time.deltaTime);
            Move(new Vector3(0f, fallSpeed * Time.deltaTime, 0f));
        }
    }

    public static partial class Physics
    {
        internal const float Skin = 1e-4f, Gravity = -9.81f;
        const int DefaultRaycastLayers = ~(1 << 2);

        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>The world box around a local-space box, through the transform.</summary>
        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Bounds b = new Bounds(t.TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3(
                    (i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
            return b;
        }

        internal static IEnumerable<Collider> Colliders()
        {
            return Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled);
        }

        static IEnumerable<Collider> InMask(int layerMask)
        {
            return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        /// <summary>Where a box of those half extents, moving from origin along dir, first touches the collider;
        /// null if it misses within maxDistance. A start inside gives distance 0 with the normal against dir.</summary>
        static RaycastHit? Sweep(Collider c, Vector3 origin, Vector3 half, Vector3 dir, float maxDistance, out bool inside)
        {
            inside = false;
            Bounds b = c.bounds;
            b.extents += half;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int k = 0; k < 3; k++)
            {
                if (Mathf.Abs(dir[k]) < 1e-8f)
                {
                    if (origin[k] < b.min[k] || origin[k] > b.max[k]) return null;
                    continue;
                }
                float t1 = (b.min[k] - origin[k]) / dir[k], t2 = (b.max[k] - origin[k]) / dir[k];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > enter) { enter = t1; enterAxis = k; }
                exit = Mathf.Min(exit, t2);
            }
            if (enter > exit || exit < 0f || enter > maxDistance) return null;
            RaycastHit hit = new RaycastHit { collider = c };
            if (enter < -Skin || enterAxis < 0)
            {
                inside = true;
                hit.normal = -dir;
                return hit;
            }
            hit.distance = Mathf.Max(0f, enter);
            Vector3 n = Vector3.zero;
            n[enterAxis] = -Mathf.Sign(dir[enterAxis]);
            hit.normal = n;
            hit.point = origin + dir * hit.distance - Vector3.Scale(n, half);
            return hit;
        }

        static RaycastHit[] SweepAll(Vector3 origin, Vector3 half, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            bool inside;
            return InMask(layerMask).Select(c => Sweep(c, origin, half, dir, maxDistance, out inside)).Where(h => h.HasValue)
                .Select(h => h.Value).OrderBy(h => h.distance).ToArray();
        }

        /// <summary>The nearest hit of a sweep, leaving out colliders it starts inside.</summary>
        static bool Cast(Vector3 origin, Vector3 half, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            hit = default(RaycastHit);
            float best = float.PositiveInfinity;
            foreach (Collider c in InMask(layerMask))
            {
                bool inside;
                RaycastHit? h = Sweep(c, origin, half, dir, maxDistance, out inside);
                if (h.HasValue && !inside && h.Value.distance < best) { best = h.Value.distance; hit = h.Value; }
            }
            return hit.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, Mathf.Infinity);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, Vector3.zero, direction, out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask);
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, Vector3.one * radius, direction, out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return SweepAll(origin, Vector3.one * radius, direction, maxDistance, layerMask);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return CapsuleCast(point1, point2, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            Vector3 half = Vector3.Max(point1 - point2, point2 - point1) / 2f + Vector3.one * radius;
            return Cast((point1 + point2) / 2f, half, direction, out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            // The test uses the box of half extent radius, so a collider near one of its corners
            // counts even though the engine's sphere would not reach it.
            return SweepAll(position, Vector3.one * radius, Vector3.up, 0f, layerMask).Select(h => h.collider).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        /// <summary>One physics step after FixedUpdate: trigger and collision messages for each body.</summary>
        internal static void Step()
        {
            Collider[] all = Colliders().ToArray();
            HashSet<(Collider, Collider)> nowTriggers = new HashSet<(Collider, Collider)>(), nowContacts = new HashSet<(Collider, Collider)>();
            foreach (CharacterController body in all.OfType<CharacterController>())
            {
                Bounds own = body.bounds;
                foreach (Collider c in all)
                {
                    if (c.transform.IsChildOf(body.transform) || nowTriggers.Contains((c, body)) || nowContacts.Contains((c, body))) continue;
                    Bounds b = c.bounds;
                    if (c.isTrigger || body.isTrigger)
                    {
                        if (own.Intersects(b)) nowTriggers.Add((body, c));
                    }
                    else
                    {
                        b.extents += Vector3.one * 0.01f;
                        if (own.Intersects(b)) nowContacts.Add((body, c));
                    }
                }
            }
            foreach ((Collider, Collider) p in nowTriggers) Send(p, triggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter", false);
            foreach ((Collider, Collider) p in triggers)
                if (!nowTriggers.Contains(p) && p.Item1 && p.Item2) Send(p, "OnTriggerExit", false);
            foreach ((Collider, Collider) p in nowContacts)
                if (!contacts.Contains(p)) Send(p, "OnCollisionEnter", true);
            triggers = nowTriggers;
            contacts = nowContacts;
        }

        static void Send((Collider, Collider) pair, string message, bool collision)
        {
            SendTo(pair.Item1, pair.Item2, message, collision);
            SendTo(pair.Item2, pair.Item1, message, collision);
        }

        static void SendTo(Collider to, Collider other, string message, bool collision)
        {
            if (!to) return;
            object arg = collision ? (object)new Collision { other = other } : other;
            foreach (MonoBehaviour m in to.gameObject.GetComponents<MonoBehaviour>())
                if (m.awoken) Engine.Send(m, message, arg);
        }

        internal static void Reset()
        {
            triggers.Clear();
            contacts.Clear();
        }
    }
}
