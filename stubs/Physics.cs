// Stand-in for the Unity engine: plain physics (bodies, colliders, rays, terrain). Plain holders, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public enum RigidbodyInterpolation { None, Interpolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>
    /// Only point, distance and collider are kept here, while Unity's RaycastHit also reports the
    /// surface normal, the transform and the rigidbody that were hit.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    /// <summary>
    /// Carries no data here, while Unity's Collision reports the other collider, the contact points
    /// and the relative velocity, so collision handlers get an empty object.
    /// </summary>
    public class Collision
    {
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float linearDamping = 0f;
        public float angularDamping = 0.05f;
        public bool useGravity = true;
        public bool isKinematic = false;
        public RigidbodyConstraints constraints = RigidbodyConstraints.None;
        public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
        public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        // Forces and velocity changes gathered until the next fixed step.
        private Vector3 pendingAcceleration;
        private Vector3 pendingVelocityChange;

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / m; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocityChange += force / m; break;
                default: pendingVelocityChange += force; break;
            }
        }

        // No rotational dynamics here: torque is not simulated.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }

        /// <summary>
        /// Sets the rotation at once, while Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        /// <summary>
        /// Bodies never sleep here, so this does nothing, while in Unity a sleeping body is left
        /// out of the simulation until it is woken.
        /// </summary>
        public void WakeUp() { }

        /// <summary>
        /// Only linear velocity is integrated here, and gravity is a fixed -9.81 on y. Unity also
        /// takes gravity from Physics.gravity, spins bodies by angularVelocity and pushes touching
        /// bodies apart. Here angularVelocity and the rotation freezes are never applied, and
        /// bodies pass through each other.
        /// </summary>
        internal void Integrate(float dt)
        {
            Vector3 acc = pendingAcceleration, dv = pendingVelocityChange;
            pendingAcceleration = Vector3.zero;
            pendingVelocityChange = Vector3.zero;
            if (isKinematic) return;
            if (useGravity) acc += new Vector3(0f, -9.81f, 0f);
            Vector3 v = linearVelocity + dv + acc * dt;
            v *= Mathf.Max(0f, 1f - linearDamping * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            linearVelocity = v;
            transform.position = transform.position + v * dt;
        }
    }

    // Base collider: the shape is a local box (mesh bounds by default), tested as an oriented box.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            return false;
        }

        internal virtual Bounds WorldBounds()
        {
            Vector3 c, s;
            if (!LocalBox(out c, out s)) return new Bounds(transform.position, Vector3.zero);
            return Shapes.BoxBounds(transform, c, s);
        }

        // Ray against the shape; false when missed or when the ray's origin lies inside it.
        internal virtual bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            Vector3 c, s;
            return LocalBox(out c, out s) && Shapes.RayBox(transform, c, s, o, d, out dist, out normal);
        }

        internal virtual bool TouchesSphere(Vector3 c, float r) { return Shapes.SphereAabb(c, r, WorldBounds()); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = size;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        private float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius())); }

        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            return Shapes.RaySphere(transform.TransformPoint(center), WorldRadius(), o, d, out dist, out normal);
        }

        internal override bool TouchesSphere(Vector3 c, float r)
        {
            float sum = WorldRadius() + r;
            return (transform.TransformPoint(center) - c).sqrMagnitude <= sum * sum;
        }
    }

    // Capsule along the local y axis; CharacterController shares it.
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Bounds WorldBounds() { return Shapes.CapsuleBounds(transform, center, radius, height); }

        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            return Shapes.RayCapsule(transform, center, radius, height, o, d, out dist, out normal);
        }

        internal override bool TouchesSphere(Vector3 c, float r) { return Shapes.SphereCapsule(transform, center, radius, height, c, r); }
    }

    /// <summary>
    /// Any mesh, convex or not, is tested as its bounding box, while Unity tests the mesh's
    /// triangles, or their convex hull when convex is set.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override bool LocalBox(out Vector3 c, out Vector3 s)
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf != null) mesh = mf.sharedMesh;
            }
            c = mesh != null ? mesh.bounds.center : Vector3.zero;
            s = mesh != null ? mesh.bounds.size : Vector3.zero;
            return mesh != null;
        }
    }

    public class CharacterController : Collider
    {
        private const float Skin = 0.05f;

        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public bool isGrounded { get; private set; }

        internal override Bounds WorldBounds() { return Shapes.CapsuleBounds(transform, center, radius, height); }

        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            return Shapes.RayCapsule(transform, center, radius, height, o, d, out dist, out normal);
        }

        internal override bool TouchesSphere(Vector3 c, float r) { return Shapes.SphereCapsule(transform, center, radius, height, c, r); }

        // Moves by motion (no wall collision), then stands on the ground found by a short ray down.
        public void Move(Vector3 motion)
        {
            // Nothing is returned here, while Unity's Move returns CollisionFlags that tell which
            // sides touched something.
            transform.position = transform.position + motion;
            Vector3 mid = transform.TransformPoint(center);
            float half = height * 0.5f * Mathf.Abs(transform.lossyScale.y);
            float bottom = mid.y - half;
            // Start above the last position when falling, so a fast fall cannot pass the ground.
            Vector3 origin = mid + Vector3.up * Mathf.Max(0f, -motion.y);
            RaycastHit hit;
            isGrounded = false;
            if (!Physics.Cast(origin, Vector3.down, out hit, origin.y - bottom + Skin, ~0, QueryTriggerInteraction.Ignore, transform))
                return;
            float ground = hit.point.y;
            if (bottom < ground || (bottom <= ground + Skin && motion.y <= 0f))
            {
                transform.position = transform.position + Vector3.up * (ground - bottom);
                isGrounded = true;
            }
        }
    }

    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;

        // The last created Terrain that is enabled on an active object.
        public static Terrain activeTerrain
        {
            get
            {
                Terrain[] all = Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None);
                for (int i = all.Length - 1; i >= 0; i--)
                {
                    if (all[i] != null && all[i].enabled) return all[i];
                }
                return null;
            }
        }

        // Flat: the height above the terrain's origin is 0 everywhere.
        public float SampleHeight(Vector3 worldPosition) { return 0f; }

        public Vector3 GetPosition() { return transform.position; }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            go.AddComponent<TerrainCollider>();
            return go;
        }
    }

    // A flat plane at the terrain object's y over its footprint (infinite without data), hit from above.
    public class TerrainCollider : Collider
    {
        private bool Footprint(Vector3 p)
        {
            Terrain t = GetComponent<Terrain>();
            if (t == null || t.terrainData == null) return true;
            Vector3 pos = transform.position, s = t.terrainData.size;
            return p.x >= pos.x && p.x <= pos.x + s.x && p.z >= pos.z && p.z <= pos.z + s.z;
        }

        internal override Bounds WorldBounds()
        {
            Terrain t = GetComponent<Terrain>();
            Vector3 pos = transform.position;
            if (t == null || t.terrainData == null) return new Bounds(pos, new Vector3(1e6f, 0f, 1e6f));
            Vector3 s = t.terrainData.size;
            return new Bounds(pos + new Vector3(s.x * 0.5f, 0f, s.z * 0.5f), new Vector3(s.x, 0f, s.z));
        }

        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            float y = transform.position.y;
            dist = 0f;
            normal = Vector3.up;
            if (d.y >= 0f || o.y < y) return false;
            dist = (y - o.y) / d.y;
            return Footprint(o + d * dist);
        }

        internal override bool TouchesSphere(Vector3 c, float r)
        {
            return Mathf.Abs(c.y - transform.position.y) <= r && Footprint(c);
        }
    }

    public static class Physics
    {
        private const int DefaultLayers = ~4; // all but "Ignore Raycast"

        private static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>(new PairComparer());

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Cast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction, null);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction, null))
            {
                if (c.TouchesSphere(position, radius)) return true;
            }
            return false;
        }

        // Nearest hit; colliders under ignoreRoot (a transform and its children) are skipped.
        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction qti, Transform ignoreRoot)
        {
            hitInfo = new RaycastHit();
            if (direction.sqrMagnitude < 1e-12f) return false;
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, qti, ignoreRoot))
            {
                float dist;
                Vector3 n;
                if (!c.Ray(origin, d, out dist, out n) || dist > maxDistance || (found && dist >= hitInfo.distance)) continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * dist, distance = dist, collider = c };
            }
            return found;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction qti, Transform ignoreRoot)
        {
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && qti == QueryTriggerInteraction.Ignore) continue;
                if (ignoreRoot != null && Under(c.transform, ignoreRoot)) continue;
                yield return c;
            }
        }

        private static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
            {
                if (t == root) return true;
            }
            return false;
        }

        private static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (Alive(c)) list.Add(c);
            }
            return list;
        }

        private static bool Alive(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        // One fixed step: move the bodies, then send the enter messages of pairs that start to overlap.
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                if (rb != null) rb.Integrate(dt);
            }

            List<Collider> cols = LiveColliders();
            Bounds[] box = new Bounds[cols.Count];
            Rigidbody[] body = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                box[i] = cols[i].WorldBounds();
                body[i] = cols[i].attachedRigidbody;
            }

            var now = new HashSet<(Collider, Collider)>(new PairComparer());
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (a.gameObject == b.gameObject) continue;
                    if (body[i] != null && (object)body[i] == body[j]) continue;
                    if (body[i] == null && body[j] == null && !(a is CharacterController) && !(b is CharacterController)) continue;
                    // Overlap is judged on world bounding boxes, while Unity uses the real shapes,
                    // so spheres, capsules and rotated boxes can report contact before they touch.
                    if (!Shapes.Overlap(box[i], box[j])) continue;
                    now.Add((a, b));
                    if (!overlapping.Contains((a, b))) enters.Add((a, b));
                }
            }
            overlapping = now;

            // Only enter messages are sent here, while Unity also sends OnTriggerStay,
            // OnTriggerExit, OnCollisionStay and OnCollisionExit.
            foreach (var (a, b) in enters)
            {
                if (!Alive(a) || !Alive(b)) continue;
                bool trigger = a.isTrigger || b.isTrigger;
                if (!trigger && a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                Send(a, b, trigger);
                if (Alive(a) && Alive(b)) Send(b, a, trigger);
            }
        }

        private static void Send(Collider self, Collider other, bool trigger)
        {
            string message = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
            object arg = trigger ? (object)other : new Collision();
            GameObject go = self.gameObject;
            go.SendToBehaviours(message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy) rb.gameObject.SendToBehaviours(message, arg);
        }

        // Unordered pair of colliders by reference.
        private class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) p, (Collider, Collider) q)
            {
                return (ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2))
                    || (ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1));
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
            }
        }
    }

    // World-space shape maths shared by the colliders.
    internal static class Shapes
    {
        internal static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y
                && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        internal static bool SphereAabb(Vector3 c, float r, Bounds b)
        {
            Vector3 min = b.min, max = b.max;
            Vector3 p = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
            return (p - c).sqrMagnitude <= r * r;
        }

        internal static Bounds BoxBounds(Transform t, Vector3 c, Vector3 s)
        {
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = c + new Vector3((i & 1) == 0 ? -0.5f * s.x : 0.5f * s.x, (i & 2) == 0 ? -0.5f * s.y : 0.5f * s.y,
                    (i & 4) == 0 ? -0.5f * s.z : 0.5f * s.z);
                Vector3 w = t.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        // Slab test in the box's local space; the ray parameter stays the world distance.
        internal static bool RayBox(Transform t, Vector3 c, Vector3 s, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            Vector3 lo3 = t.InverseTransformPoint(o), ld3 = t.InverseTransformVector(d);
            float[] lo = { lo3.x, lo3.y, lo3.z }, ld = { ld3.x, ld3.y, ld3.z };
            float[] min = { c.x - s.x * 0.5f, c.y - s.y * 0.5f, c.z - s.z * 0.5f };
            float[] max = { c.x + s.x * 0.5f, c.y + s.y * 0.5f, c.z + s.z * 0.5f };
            float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity, sign = 0f;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-9f)
                {
                    if (lo[i] < min[i] || lo[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - lo[i]) / ld[i], t2 = (max[i] - lo[i]) / ld[i], face = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; face = 1f; }
                if (t1 > tIn) { tIn = t1; axis = i; sign = face; }
                if (t2 < tOut) tOut = t2;
            }
            // tIn < 0 means the origin is inside (skipped) or the box is behind.
            if (axis < 0 || tIn > tOut || tIn < 0f) return false;
            dist = tIn;
            Vector3 n = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            normal = t.TransformDirection(n).normalized;
            return true;
        }

        internal static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc < 0f || b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            dist = -b - Mathf.Sqrt(disc);
            normal = (o + d * dist - c).normalized;
            return true;
        }

        // World segment ends and radius: radius scales with max(|x|,|z|), height with |y|.
        internal static void Capsule(Transform t, Vector3 center, float radius, float height, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = t.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
            Vector3 mid = t.TransformPoint(center), up = t.up;
            a = mid + up * half;
            b = mid - up * half;
        }

        internal static Bounds CapsuleBounds(Transform t, Vector3 center, float radius, float height)
        {
            Vector3 a, b;
            float r;
            Capsule(t, center, radius, height, out a, out b, out r);
            Vector3 min = Vector3.Min(a, b) - Vector3.one * r, max = Vector3.Max(a, b) + Vector3.one * r;
            return new Bounds((min + max) * 0.5f, max - min);
        }

        private static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        internal static bool SphereCapsule(Transform t, Vector3 center, float radius, float height, Vector3 c, float rc)
        {
            Vector3 a, b;
            float r;
            Capsule(t, center, radius, height, out a, out b, out r);
            return (ClosestOnSegment(c, a, b) - c).sqrMagnitude <= (r + rc) * (r + rc);
        }

        internal static bool RayCapsule(Transform t, Vector3 center, float radius, float height, Vector3 o, Vector3 d,
            out float dist, out Vector3 normal)
        {
            Vector3 a, b;
            float r;
            Capsule(t, center, radius, height, out a, out b, out r);
            dist = float.PositiveInfinity;
            normal = Vector3.zero;
            if ((ClosestOnSegment(o, a, b) - o).sqrMagnitude < r * r) return false;
            float td;
            Vector3 tn;
            if (RaySphere(a, r, o, d, out td, out tn) && td < dist) { dist = td; normal = tn; }
            if (RaySphere(b, r, o, d, out td, out tn) && td < dist) { dist = td; normal = tn; }
            float len = (a - b).magnitude;
            if (len > 1e-6f)
            {
                Vector3 n = (a - b) / len, m = o - b;
                float md = Vector3.Dot(m, n), dd = Vector3.Dot(d, n);
                Vector3 mp = m - n * md, dp = d - n * dd;
                float qa = dp.sqrMagnitude, qb = Vector3.Dot(mp, dp), qc = mp.sqrMagnitude - r * r;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / qa, h = md + tc * dd;
                    if (tc >= 0f && h >= 0f && h <= len && tc < dist)
                    {
                        dist = tc;
                        normal = (o + d * tc - (b + n * h)).normalized;
                    }
                }
            }
            return dist < float.PositiveInfinity;
        }
    }
}
