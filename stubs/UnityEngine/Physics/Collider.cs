// 替身：Unity 的 Collider、BoxCollider、SphereCollider、CapsuleCollider、MeshCollider、CharacterController、Rigidbody（stand-in for UnityEngine colliders; real shape maths, no dynamics）
namespace UnityEngine
{
    /// <summary>A collider's shape in world space: an oriented box, a sphere or a capsule (segment + radius).</summary>
    internal struct ColliderShape
    {
        public enum Kind { Box, Sphere, Capsule }
        public Kind kind;
        public Vector3 center;                 // box / sphere centre
        public Vector3 axisX, axisY, axisZ;    // box axes (unit)
        public Vector3 halfExtents;            // box half sizes along the axes
        public float radius;                   // sphere / capsule radius
        public Vector3 p0, p1;                 // capsule segment
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space shape, or false when the collider has no shape (e.g. a MeshCollider without a mesh).</summary>
        internal virtual bool GetShape(out ColliderShape shape)
        {
            shape = default;
            return false;
        }

        /// <summary>World axis-aligned bounding box.</summary>
        public Bounds bounds
        {
            get
            {
                if (!GetShape(out ColliderShape s)) return new Bounds(transform.position, Vector3.zero);
                switch (s.kind)
                {
                    case ColliderShape.Kind.Sphere:
                        return new Bounds(s.center, Vector3.one * (2f * s.radius));
                    case ColliderShape.Kind.Capsule:
                        Vector3 min = Vector3.Min(s.p0, s.p1) - Vector3.one * s.radius;
                        Vector3 max = Vector3.Max(s.p0, s.p1) + Vector3.one * s.radius;
                        return new Bounds((min + max) * 0.5f, max - min);
                    default:
                        Vector3 e = s.halfExtents;
                        var ext = new Vector3(
                            Mathf.Abs(s.axisX.x) * e.x + Mathf.Abs(s.axisY.x) * e.y + Mathf.Abs(s.axisZ.x) * e.z,
                            Mathf.Abs(s.axisX.y) * e.x + Mathf.Abs(s.axisY.y) * e.y + Mathf.Abs(s.axisZ.y) * e.z,
                            Mathf.Abs(s.axisX.z) * e.x + Mathf.Abs(s.axisY.z) * e.y + Mathf.Abs(s.axisZ.z) * e.z);
                        return new Bounds(s.center, ext * 2f);
                }
            }
        }

        /// <summary>Ray against this collider only (layers ignored). A ray starting inside does not hit, as in Unity.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 d = ray.direction;
            if (d.sqrMagnitude < 1e-12f || !GetShape(out ColliderShape s)) return false;
            d = d.normalized;
            if (!ShapeMath.Ray(s, ray.origin, d, out float t, out Vector3 n) || t > maxDistance) return false;
            hitInfo = new RaycastHit(this, ray.origin + d * t, n, t);
            return true;
        }

        /// <summary>The point on (or in) the collider closest to position.</summary>
        public Vector3 ClosestPoint(Vector3 position) =>
            GetShape(out ColliderShape s) ? ShapeMath.ClosestPoint(s, position) : transform.position;

        // ---- helpers for the subclasses ----
        internal static Vector3 AbsScale(Vector3 s) => new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));

        internal ColliderShape BoxShape(Vector3 localCenter, Vector3 localSize)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 s = AbsScale(t.lossyScale);
            return new ColliderShape
            {
                kind = ColliderShape.Kind.Box,
                center = t.TransformPoint(localCenter),
                axisX = r * Vector3.right,
                axisY = r * Vector3.up,
                axisZ = r * Vector3.forward,
                halfExtents = new Vector3(Mathf.Abs(localSize.x) * s.x, Mathf.Abs(localSize.y) * s.y, Mathf.Abs(localSize.z) * s.z) * 0.5f,
            };
        }

        /// <summary>Capsule along local axis direction (0 = X, 1 = Y, 2 = Z); radius scaled by the larger other axis, as Unity does.</summary>
        internal ColliderShape CapsuleShape(Vector3 localCenter, float radius, float height, int direction)
        {
            Transform t = transform;
            Vector3 s = AbsScale(t.lossyScale);
            float axisScale, radiusScale;
            Vector3 localAxis;
            switch (direction)
            {
                case 0: axisScale = s.x; radiusScale = Mathf.Max(s.y, s.z); localAxis = Vector3.right; break;
                case 2: axisScale = s.z; radiusScale = Mathf.Max(s.x, s.y); localAxis = Vector3.forward; break;
                default: axisScale = s.y; radiusScale = Mathf.Max(s.x, s.z); localAxis = Vector3.up; break;
            }
            float r = Mathf.Abs(radius) * radiusScale;
            float half = Mathf.Max(Mathf.Abs(height) * axisScale * 0.5f, r);
            Vector3 c = t.TransformPoint(localCenter);
            Vector3 axis = t.rotation * localAxis;
            return new ColliderShape { kind = ColliderShape.Kind.Capsule, center = c, radius = r, p0 = c - axis * (half - r), p1 = c + axis * (half - r) };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool GetShape(out ColliderShape shape)
        {
            shape = BoxShape(center, size);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool GetShape(out ColliderShape shape)
        {
            Vector3 s = AbsScale(transform.lossyScale);
            shape = new ColliderShape
            {
                kind = ColliderShape.Kind.Sphere,
                center = transform.TransformPoint(center),
                radius = Mathf.Abs(radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z)),
            };
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;

        internal override bool GetShape(out ColliderShape shape)
        {
            shape = CapsuleShape(center, radius, height, direction);
            return true;
        }
    }

    /// <summary>Tested against the mesh bounds as an oriented box (no triangle test).</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool GetShape(out ColliderShape shape)
        {
            // Unity fills sharedMesh from the MeshFilter when the collider is added; an unset one falls back to it.
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null) mesh = filter.sharedMesh;
            }
            if (mesh == null) { shape = default; return false; }
            shape = BoxShape(mesh.bounds.center, mesh.bounds.size);
            return true;
        }
    }

    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    /// <summary>A Y capsule. Move translates plainly (no collision response); isGrounded comes from a short ray below.</summary>
    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public float minMoveDistance = 0.001f;
        public float skinWidth = 0.08f;

        [field: System.NonSerialized] public bool isGrounded { get; private set; }

        internal override bool GetShape(out ColliderShape shape)
        {
            shape = CapsuleShape(center, radius, height, 1);
            return true;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (motion.magnitude >= minMoveDistance)
                transform.position += motion;

            // Ground check: a ray from the capsule's lowest sphere centre down to just past its bottom.
            GetShape(out ColliderShape s);
            Vector3 bottomCentre = s.p0.y < s.p1.y ? s.p0 : s.p1;
            isGrounded = false;
            foreach (RaycastHit hit in Physics.RaycastAll(new Ray(bottomCentre, Vector3.down), s.radius + skinWidth + 0.01f))
                if (hit.collider != this && !hit.collider.isTrigger) { isGrounded = true; break; }
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>State only: no dynamics are simulated; a force or torque changes velocity / angularVelocity as one physics step would.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        /// <summary>Diagonal inertia; Unity computes it from the colliders, here (1,1,1) unless set.</summary>
        public Vector3 inertiaTensor = Vector3.one;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode, new Vector3(mass, mass, mass)); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode, inertiaTensor); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);

        static Vector3 Change(Vector3 f, ForceMode mode, Vector3 m)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) f = new Vector3(f.x / m.x, f.y / m.y, f.z / m.z);
            return mode == ForceMode.Force || mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : f;
        }
    }
}
