// Stand-in of Unity's physics (UnityEngine): axis-aligned box colliders, ray and line casts,
// rigidbodies that move where they are told, trigger enter/exit and collision-stay events.
// No forces, gravity or collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum RigidbodyInterpolation { None, Interpolate }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
                return null;
            }
        }

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                // Rotation is ignored here: a rotated box keeps its unrotated extents, whereas
                // Unity's bounds enclose the rotated box.
                Vector3 scale = transform.lossyScale, s = Vector3.Scale(size, scale);
                return new Bounds(transform.position + Vector3.Scale(center, scale),
                    new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7;

        /// <summary>
        /// The body moves at once, not at the next physics step as with Unity's MovePosition.
        /// </summary>
        public void MovePosition(Vector3 target) => position = target;

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 change = transform.rotation * torque;
            // No mass or inertia is applied and the change takes effect at once, so Force acts as
            // Acceleration and Impulse as VelocityChange, unlike Unity.
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) change *= Time.fixedDeltaTime;
            Vector3 w = angularVelocity + change;
            angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class LayerMask
    {
        static readonly List<string> layers = new() { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>Built-in layers keep Unity's numbers; a project layer gets the next free one on first use.</summary>
        public static int NameToLayer(string name)
        {
            lock (layers)
            {
                int i = layers.IndexOf(name);
                // An unknown name is added as a new layer, where Unity's NameToLayer returns -1.
                if (i < 0) { layers.Add(name); i = layers.Count - 1; }
                return i;
            }
        }

        public static int GetMask(params string[] names) => names.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> triggerPairs = new();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, maxDistance, layerMask, out hit);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction.normalized, maxDistance, layerMask, out hit);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = DefaultRaycastLayers) =>
            Cast(start, (end - start).normalized, (end - start).magnitude, layerMask, out hit);

        static List<Collider> Colliders() =>
            Scene.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled).ToList();

        /// <summary>Nearest box in front of the origin; a ray that starts inside a box does not hit it.</summary>
        static bool Cast(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            float best = maxDistance;
            if (dir.sqrMagnitude == 0) return false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float near = 0, far = float.MaxValue;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = Get(origin, axis), d = Get(dir, axis), lo = Get(b.min, axis), hi = Get(b.max, axis);
                    if (Mathf.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                    miss = near > far;
                }
                if (!miss && near <= best)
                {
                    best = near;
                    hit = new RaycastHit { collider = c, point = origin + dir * near, distance = near };
                }
            }
            return hit.collider is not null;
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        /// <summary>One fixed step: trigger enter/exit and collision stay for every rigidbody's colliders.</summary>
        internal static void Simulate()
        {
            List<Collider> colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider own in colliders)
            {
                if (own.GetComponent<Rigidbody>() is not Rigidbody rb) continue;
                Bounds a = own.bounds;
                foreach (Collider other in colliders)
                {
                    if (!a.Intersects(other.bounds) || other.attachedRigidbody == rb) continue;
                    // Only OnCollisionStay is raised, and only on the rigidbody's own object;
                    // Unity also sends OnCollisionEnter and OnCollisionExit, and messages both
                    // objects.
                    if (own.isTrigger || other.isTrigger) now.Add((own, other));
                    else SendAll(own.gameObject, "OnCollisionStay", new Collision { collider = other, contacts = new[] { Contact(a, other.bounds) } });
                }
            }
            foreach (var (own, other) in now.Except(triggerPairs).ToList())
            {
                SendAll(own.gameObject, "OnTriggerEnter", other);
                SendAll(other.gameObject, "OnTriggerEnter", own);
            }
            foreach (var (own, other) in triggerPairs.Except(now).ToList())
            {
                if (!own.destroyed) SendAll(own.gameObject, "OnTriggerExit", other);
                if (!other.destroyed) SendAll(other.gameObject, "OnTriggerExit", own);
            }
            triggerPairs.Clear();
            triggerPairs.UnionWith(now);
        }

        /// <summary>The normal points from the other box towards the rigidbody's, along the shallowest overlap.</summary>
        static ContactPoint Contact(Bounds own, Bounds other)
        {
            Vector3 d = own.center - other.center, overlap = own.extents + other.extents - new Vector3(Mathf.Abs(d.x), Mathf.Abs(d.y), Mathf.Abs(d.z));
            Vector3 normal = overlap.x <= overlap.y && overlap.x <= overlap.z ? new Vector3(d.x < 0 ? -1 : 1, 0, 0)
                : overlap.y <= overlap.z ? new Vector3(0, d.y < 0 ? -1 : 1, 0)
                : new Vector3(0, 0, d.z < 0 ? -1 : 1);
            // The contact point is the other box's centre, not a point on the touching faces as in
            // Unity.
            return new ContactPoint { normal = normal, point = other.center };
        }

        static void SendAll(GameObject target, string message, object argument)
        {
            // Disabled behaviours get no message here, while Unity also sends collision and
            // trigger events to disabled scripts.
            foreach (Behaviour b in target.components.OfType<Behaviour>().ToList())
                if (b.isActiveAndEnabled) b.Send(message, argument);
        }
    }
}
