// Stands in for the game engine: colliders, rigid bodies and physics queries from collider bounds, without simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A collision shape; its bounds follow the transform.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    /// <summary>A box collision shape.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>A sphere collision shape.</summary>
    public class SphereCollider : Collider
    {
    }

    /// <summary>A rigid body: velocity and settings are kept, forces change velocity, nothing is simulated.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void AddForce(Vector3 force) { velocity += force * Time.fixedDeltaTime / mass; }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += mode == ForceMode.VelocityChange ? force : mode == ForceMode.Impulse ? force / mass : force * Time.fixedDeltaTime;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForce(force); }
        public void AddTorque(float x, float y, float z) { angularVelocity += new Vector3(x, y, z) * Time.fixedDeltaTime / mass; }
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    /// <summary>Which axes a rigid body may not move or turn on.</summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotation = 112
    }

    /// <summary>How a force is applied.</summary>
    public enum ForceMode
    {
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    /// <summary>What a collision message carries.</summary>
    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; set; }
        public GameObject gameObject { get { return collider?.gameObject; } }
        public Rigidbody rigidbody { get { return collider?.rigidbody; } }
        public Transform transform { get { return collider?.transform; } }
    }

    /// <summary>One contact of a collision.</summary>
    public struct ContactPoint
    {
        public Vector3 normal { get; set; }
    }

    /// <summary>What a ray hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
    }

    /// <summary>Physics queries, answered from the active colliders' world bounds (boxes); nothing is simulated.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders(~0).Where(c => (Closest(c.bounds, position) - position).magnitude <= radius).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction) { return Cast(origin, direction, radius, Mathf.Infinity, ~0); }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance) { return Cast(origin, direction, radius, distance, ~0); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { return First(Cast(start, end - start, 0, (end - start).magnitude, ~0), out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return First(Cast(ray.origin, ray.direction, 0, Mathf.Infinity, ~0), out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return First(Cast(origin, direction, 0, distance, ~0), out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { return First(Cast(origin, direction, 0, distance, layerMask), out hitInfo); }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        static Vector3 Closest(Bounds b, Vector3 p)
        {
            Vector3 min = b.center - b.extents, max = b.center + b.extents;
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        /// <summary>What a sphere of the radius (0: a ray) moving from origin along direction meets within distance, nearest first.</summary>
        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float distance, int layerMask)
        {
            Vector3 d = direction.normalized;
            List<KeyValuePair<float, RaycastHit>> hits = new List<KeyValuePair<float, RaycastHit>>();
            if (d == Vector3.zero)
            {
                return new RaycastHit[0];
            }
            foreach (Collider c in Colliders(layerMask))
            {
                // Slab test against the box grown by the radius.
                float enter = 0, exit = distance;
                Vector3 min = c.bounds.center - c.bounds.extents, max = c.bounds.center + c.bounds.extents;
                float[] os = { origin.x, origin.y, origin.z }, vs = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    float o = os[axis], v = vs[axis], lo = mins[axis] - radius, hi = maxs[axis] + radius;
                    if (Mathf.Abs(v) < 1e-6f)
                    {
                        if (o < lo || o > hi)
                        {
                            enter = exit + 1;
                        }
                        continue;
                    }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }
                // A ray does not find the collider it starts inside.
                if (enter <= exit && (radius > 0 || enter > 0))
                {
                    hits.Add(new KeyValuePair<float, RaycastHit>(enter, new RaycastHit { collider = c, point = Closest(c.bounds, origin + d * enter) }));
                }
            }
            return hits.OrderBy(h => h.Key).Select(h => h.Value).ToArray();
        }

        static bool First(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
        }
    }
}
