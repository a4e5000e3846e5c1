// Stand-in for the Unity engine: physics as plain data. There is no simulation: rigidbodies keep
// their values, colliders have bounds from their transforms, and Physics.Raycast tests rays against
// those bounds (axis-aligned boxes).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public partial class Collider : Component
    {
        /// <summary>
        /// Always true and has no setter, so a collider here can't be switched off, while Unity's
        /// Collider.enabled can be set to false to drop it from raycasts.
        /// </summary>
        public bool enabled { get; } = true;
        public bool isTrigger { get; set; }

        // World axis-aligned bounds of the collider's local box.
        public virtual Bounds bounds => Bounds.FromLocalBox(transform, LocalCenter, LocalSize);

        /// <summary>
        /// Every collider except BoxCollider gets a unit box centred on its transform, so a
        /// MeshCollider's bounds ignore any mesh, unlike Unity, where they come from the mesh.
        /// </summary>
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public partial class MeshCollider : Collider { }

    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }

        /// <summary>
        /// The normal argument is discarded and no normal is stored, unlike Unity's ContactPoint,
        /// which carries one.
        /// </summary>
        public ContactPoint(Vector3 point, Vector3 normal) : this() { this.point = point; }
    }

    // What the start program passes to OnCollisionEnter & co.
    public partial class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Collision(Collider collider, params ContactPoint[] contacts) { this.collider = collider; this.contacts = contacts ?? new ContactPoint[0]; }
    }

    public partial struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        internal static RaycastHit MakeHit(Collider c, float d)
        {
            return new RaycastHit { distance = d, collider = c };
        }

        static IEnumerable<RaycastHit> Hits(Ray ray, float distance, int layerMask)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider>())
                    if (c.enabled && c.bounds.IntersectRay(ray, out float d) && d <= distance)
                        yield return MakeHit(c, d);
            }
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            // The hits are sorted nearest first here, while Unity does not guarantee any order for
            // RaycastAll results.
            return Hits(ray, distance, layerMask).OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, distance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
        }
    }
}
