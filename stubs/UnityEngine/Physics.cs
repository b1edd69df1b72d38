// Stand-in for Unity's engine (physics): queries against the scene's colliders; CharacterController moves in straight lines; nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Collide,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        Acceleration = 5,
    }

    public struct LayerMask
    {
        /// <summary>The layers by number: Unity's built-in ones and the ones the game's code asks for.</summary>
        static readonly string[] names = { "Default", "", "Ignore Raycast", "", "", "", "", "", "Player", "Bounding", "Item", "Shield", "Vehicle", "VehicleBody" };

        public static int NameToLayer(string layerName)
        {
            // Only the layers in the table have names here. A user layer that a Unity project
            // would define gives -1, and GetMask leaves it out.
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames)
                if (NameToLayer(name) >= 0) mask |= 1 << NameToLayer(name);
            return mask;
        }
    }

    public struct Ray
    {
        Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get { return dir; }
            set { dir = value.normalized; }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }

        public Transform transform
        {
            // Unity gives the transform of the Rigidbody the hit collider is attached to, when
            // there is one. This stub always gives the collider's own transform.
            get { return collider == null ? null : collider.transform; }
        }
    }

    public class PhysicMaterial : Object
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>The collider's solid in world space.</summary>
        internal abstract Shape Shape();
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape Shape()
        {
            var c = transform.TransformPoint(center);
            return new Shape(c, c, radius * UnityEngine.Shape.Scale(transform));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape Shape()
        {
            var s = Vector3.Scale(size, transform.lossyScale) / 2;
            return new Shape(transform.TransformPoint(center), transform.rotation, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class CharacterController : Collider
    {
        const float Skin = 0.01f;
        float fallSpeed;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isGrounded { get; private set; }

        internal override Shape Shape()
        {
            return UnityEngine.Shape.Capsule(transform, center, radius, height, Vector3.up);
        }

        /// <summary>Moves at the speed along the ground, with gravity added, for one frame.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            fallSpeed = (isGrounded ? 0 : fallSpeed) - 9.81f * Time.deltaTime;
            Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
            return isGrounded;
        }

        /// <summary>Moves up or down, then along the ground, in straight lines. A solid collider in the way stops the
        /// move (what is left slides along it once); it is grounded when it rests on something.</summary>
        public void Move(Vector3 motion)
        {
            // Unity's Move returns CollisionFlags and applies stepOffset and slopeLimit. This one
            // returns nothing and has neither, so whether the controller climbs depends only on
            // the slide along the hit normal.
            isGrounded = false;
            Step(new Vector3(0, motion.y, 0));
            var flat = new Vector3(motion.x, 0, motion.z);
            var before = transform.position;
            var normal = Step(flat);
            if (normal != Vector3.zero)
            {
                var rest = flat - (transform.position - before);
                Step(rest - normal * Vector3.Dot(rest, normal));
            }
        }

        Vector3 Step(Vector3 motion)
        {
            float length = motion.magnitude;
            if (length < 1e-6f) return Vector3.zero;
            var dir = motion / length;
            var shape = Shape();
            RaycastHit nearest = default;
            bool found = false;
            // Unity consults the layer collision matrix here, but this stub ignores layers
            // entirely. Every enabled non-trigger collider on an active object blocks the move,
            // except the controller itself, colliders under its transform, and pairs passed to
            // IgnoreCollision.
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && !c.isTrigger && !Physics.Under(c.transform, transform) && !Physics.Ignored(this, c)
                    && Physics.Sweep(shape, dir, length + Skin, c, true, out var hit) && (!found || hit.distance < nearest.distance))
                {
                    nearest = hit;
                    found = true;
                }
            transform.position += dir * (found ? Mathf.Max(0, nearest.distance - Skin) : length);
            if (found && nearest.normal.y > 0.5f) isGrounded = true;
            return found ? nearest.normal : Vector3.zero;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Unity moves a body by its velocity each physics step. Here the velocity is only stored,
        /// and the transform never moves by it.
        /// </summary>
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Changes the velocity as Unity would over one physics step; nothing is simulated.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float scale = mode == ForceMode.Force ? Time.fixedDeltaTime / mass : mode == ForceMode.Impulse ? 1 / mass : mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1;
            velocity += force * scale;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        /// <summary>Whether queries with QueryTriggerInteraction.UseGlobal hit triggers.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Shape(origin, origin, 0), direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Shape(origin, origin, 0), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Shape(origin, origin, radius), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Shape(start, start, 0), end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var sphere = new Shape(position, position, radius);
            return Candidates(layerMask, queryTriggerInteraction).Where(c => UnityEngine.Shape.Gap(sphere, c.Shape(), out _, out _) <= 0).ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Shape(center, orientation, halfExtents);
            return Candidates(layermask, queryTriggerInteraction).Any(c => UnityEngine.Shape.Gap(box, c.Shape(), out _, out _) <= 0);
        }

        /// <summary>Remembered: a CharacterController's moves pass through a collider it ignores.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            ignored.Remove((collider2, collider1));
            if (ignore)
                ignored.Add((collider1, collider2));
            else
                ignored.Remove((collider1, collider2));
        }

        internal static bool Ignored(Collider a, Collider b)
        {
            return ignored.Contains((a, b)) || ignored.Contains((b, a));
        }

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && (triggers || !c.isTrigger));
        }

        static bool Cast(Shape shape, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hitInfo = default;
            bool found = false;
            foreach (var c in Candidates(layerMask, query))
                if (Sweep(shape, direction.normalized, maxDistance, c, false, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        /// <summary>Moves the shape along the direction until it touches the collider, each step up to the plane that
        /// parts them. A collider the shape starts in is not hit, as in Unity; a mover (into) is stopped by one it
        /// starts touching if it moves into it.</summary>
        internal static bool Sweep(Shape shape, Vector3 dir, float maxDistance, Collider c, bool into, out RaycastHit hit)
        {
            hit = default;
            var solid = c.Shape();
            float t = 0;
            // Unity finds the contact exactly. Here the shape advances by the gap divided by the
            // closing speed and counts as hitting once the gap is under 0.001, so hit distances
            // are approximate. A sweep still not settled after 64 advances reports no hit.
            for (int i = 0; i < 64 && t <= maxDistance; i++)
            {
                float gap = UnityEngine.Shape.Gap(shape.Moved(dir * t), solid, out var ps, out var pc);
                var normal = (ps - pc).normalized;
                if (gap < 1e-3f)
                {
                    if (i == 0 && (!into || Vector3.Dot(dir, normal) >= 0)) return false;
                    hit = new RaycastHit { point = pc + normal * solid.radius, normal = normal, distance = t, collider = c };
                    return true;
                }
                float approach = -Vector3.Dot(dir, normal);
                if (approach < 1e-6f) return false;
                t += gap / approach;
            }
            return false;
        }

        internal static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }
    }

    /// <summary>A convex solid: a segment grown by a radius (point, sphere, capsule), or a box.</summary>
    struct Shape
    {
        readonly Vector3 a, b, half;
        readonly Quaternion rotation;
        readonly bool box;
        internal readonly float radius;

        internal Shape(Vector3 a, Vector3 b, float radius)
        {
            this.a = a;
            this.b = b;
            this.radius = radius;
            half = default;
            rotation = default;
            box = false;
        }

        internal Shape(Vector3 center, Quaternion rotation, Vector3 half)
        {
            a = b = center;
            this.rotation = rotation;
            this.half = half;
            radius = 0;
            box = true;
        }

        internal static float Scale(Transform t)
        {
            var s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal static Shape Capsule(Transform t, Vector3 center, float radius, float height, Vector3 axis)
        {
            float scale = Scale(t), r = radius * scale;
            var c = t.TransformPoint(center);
            var w = t.rotation * axis * Mathf.Max(0, height * scale / 2 - r);
            return new Shape(c - w, c + w, r);
        }

        internal Shape Moved(Vector3 offset)
        {
            return box ? new Shape(a + offset, rotation, half) : new Shape(a + offset, b + offset, radius);
        }

        /// <summary>The point of the core (the segment or the box) nearest to p.</summary>
        Vector3 Core(Vector3 p)
        {
            if (box)
            {
                var local = Quaternion.Inverse(rotation) * (p - a);
                return a + rotation * new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            }
            var ab = b - a;
            return ab.sqrMagnitude < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
        }

        /// <summary>The gap between two shapes (below zero when they overlap), with the nearest points of their cores,
        /// found by projecting onto each core in turn.</summary>
        internal static float Gap(Shape s, Shape c, out Vector3 ps, out Vector3 pc)
        {
            ps = (s.a + s.b) / 2;
            pc = c.Core(ps);
            for (int i = 0; i < 32; i++)
            {
                var next = s.Core(pc);
                bool settled = (next - ps).sqrMagnitude < 1e-12f;
                ps = next;
                pc = c.Core(ps);
                if (settled) break;
            }
            return (ps - pc).magnitude - s.radius - c.radius;
        }
    }
}
