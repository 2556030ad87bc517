// Stands in for the game engine: colliders, rigid bodies and physics queries, as holders without simulation.
using System;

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

    /// <summary>Physics queries: nothing is simulated, so they find nothing.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction) { return new RaycastHit[0]; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance) { return new RaycastHit[0]; }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
        }
    }
}
