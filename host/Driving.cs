using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The physics engine's part in the `move` command. The object goes from where it is to the new
    /// pose in small steps (0.1 units, 5 degrees). Its bounds are those of its own solid colliders
    /// (its children's included; a point where it has none). A trigger collider those bounds come to
    /// overlap gets OnTriggerEnter, one they leave OnTriggerExit, and the object gets the same with
    /// the trigger. A solid collider they run into gets OnCollisionEnter, and so does the object; the
    /// object then stops at its last free step. Solid colliders it already overlaps when the move
    /// starts are passed through. Inactive objects take no part.
    /// </summary>
    public static class Driving
    {
        private const float Step = 0.1f;
        private const float TurnStep = 5f;

        /// <summary>The triggers each moved object is inside.</summary>
        private static readonly Dictionary<GameObject, HashSet<Collider>> Inside = new Dictionary<GameObject, HashSet<Collider>>();

        /// <summary>Moves the object to that position and heading (degrees about y); returns the obstacle hit, if any.</summary>
        public static Collider Move(GameObject mover, Vector3 position, float? heading)
        {
            var t = mover.transform;
            var fromPosition = t.position;
            var fromHeading = t.eulerAngles.y;
            var turn = heading.HasValue ? Mathf.DeltaAngle(fromHeading, heading.Value) : 0f;
            var steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(Vector3.Distance(fromPosition, position) / Step, Mathf.Abs(turn) / TurnStep)));
            var passed = Touching(mover).Where(c => !c.isTrigger).ToList();
            for (var i = 1; i <= steps; i++)
            {
                var lastPosition = t.position;
                var lastRotation = t.rotation;
                t.position = Vector3.Lerp(fromPosition, position, (float)i / steps);
                if (heading.HasValue)
                    t.eulerAngles = new Vector3(0, fromHeading + turn * i / steps, 0);
                var touching = Touching(mover);
                var hit = touching.FirstOrDefault(c => !c.isTrigger && !passed.Contains(c));
                if (hit != null)
                {
                    t.position = lastPosition;
                    t.rotation = lastRotation;
                    Collide(mover, hit);
                    return hit;
                }
                Triggers(mover, touching.Where(c => c.isTrigger));
            }
            return null;
        }

        /// <summary>Forgets which triggers the objects are in (a new start of the program).</summary>
        public static void Reset()
        {
            Inside.Clear();
        }

        private static IEnumerable<Collider> Own(GameObject mover)
        {
            return mover.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger);
        }

        private static Bounds BoundsOf(GameObject mover)
        {
            var own = Own(mover).ToList();
            if (own.Count == 0)
                return new Bounds(mover.transform.position, Vector3.zero);
            var bounds = own[0].bounds;
            foreach (var collider in own.Skip(1))
                bounds.Encapsulate(collider.bounds);
            return bounds;
        }

        private static List<Collider> Touching(GameObject mover)
        {
            var bounds = BoundsOf(mover);
            return Engine.AllGameObjects
                .Where(g => g.activeInHierarchy && !g.transform.IsChildOf(mover.transform))
                .SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.bounds.Intersects(bounds))
                .ToList();
        }

        private static void Triggers(GameObject mover, IEnumerable<Collider> now)
        {
            if (!Inside.TryGetValue(mover, out var before))
                Inside[mover] = before = new HashSet<Collider>();
            var own = Own(mover).FirstOrDefault();
            var current = new HashSet<Collider>(now);
            foreach (var left in before.Where(c => !current.Contains(c) && c && c.gameObject.activeInHierarchy).ToList())
            {
                left.gameObject.SendMessage("OnTriggerExit", own, SendMessageOptions.DontRequireReceiver);
                mover.SendMessage("OnTriggerExit", left, SendMessageOptions.DontRequireReceiver);
            }
            foreach (var entered in current.Where(c => !before.Contains(c)).ToList())
            {
                entered.gameObject.SendMessage("OnTriggerEnter", own, SendMessageOptions.DontRequireReceiver);
                mover.SendMessage("OnTriggerEnter", entered, SendMessageOptions.DontRequireReceiver);
            }
            Inside[mover] = current;
        }

        private static void Collide(GameObject mover, Collider obstacle)
        {
            var own = Own(mover).FirstOrDefault();
            var center = BoundsOf(mover).center;
            var point = obstacle.ClosestPointOnBounds(center);
            var normal = (center - point).normalized;
            obstacle.gameObject.SendMessage("OnCollisionEnter", new Collision(own, new ContactPoint(point, -normal)), SendMessageOptions.DontRequireReceiver);
            mover.SendMessage("OnCollisionEnter", new Collision(obstacle, new ContactPoint(point, normal)), SendMessageOptions.DontRequireReceiver);
        }
    }
}
