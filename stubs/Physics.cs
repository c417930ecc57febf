// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D, CircleCollider2D, BoxCollider2D,
// Physics2D): bodies move by their velocity, with no gravity and no collision response; colliders
// report the colliders they overlap.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        bool m_asleep;

        public bool IsAwake() => !m_asleep;
        public void Sleep() => m_asleep = true;
        public void WakeUp() => m_asleep = false;
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            ignored.Add((collider1, collider2));
            ignored.Add((collider2, collider1));
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector3 center => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, offset);

        /// <summary>
        /// Fills the array with the enabled colliders on active objects that overlap this one,
        /// triggers included and ignored pairs left out, and returns how many.
        /// </summary>
        public int GetContacts(Collider2D[] colliders)
        {
            // Overlap is tested at the moment of the call, whereas Unity reports contacts found in
            // its last physics step, so results here follow any move made earlier in the same
            // frame.
            int count = 0;
            if (!isActiveAndEnabled)
                return 0;
            foreach (Collider2D other in Engine.Collect<Collider2D>())
                if (count < colliders.Length && other != this && !Physics2D.ignored.Contains((this, other)) && Overlaps(this, other))
                    colliders[count++] = other;
            return count;
        }

        static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D circleA && b is CircleCollider2D circleB)
                return ((Vector2)(circleA.center - circleB.center)).magnitude <= circleA.worldRadius + circleB.worldRadius;
            if (a is CircleCollider2D circle)
                return CircleTouchesBox(circle, (BoxCollider2D)b);
            if (b is CircleCollider2D circle2)
                return CircleTouchesBox(circle2, (BoxCollider2D)a);
            return BoxesOverlap((BoxCollider2D)a, (BoxCollider2D)b);
        }

        static bool CircleTouchesBox(CircleCollider2D circle, BoxCollider2D box)
        {
            Vector3 local = Quaternion.Euler(0, 0, -box.transform.rotation.angle) * (circle.center - box.center);
            Vector2 half = box.halfSize;
            var nearest = new Vector2(System.Math.Clamp(local.x, -half.x, half.x), System.Math.Clamp(local.y, -half.y, half.y));
            return new Vector2(local.x - nearest.x, local.y - nearest.y).magnitude <= circle.worldRadius;
        }

        /// <summary>Separating axis test over both boxes' axes.</summary>
        static bool BoxesOverlap(BoxCollider2D a, BoxCollider2D b)
        {
            Vector3 between = b.center - a.center;
            foreach (BoxCollider2D owner in new[] { a, b })
                for (int i = 0; i < 2; i++)
                {
                    Vector3 axis = owner.transform.rotation * (i == 0 ? new Vector3(1, 0) : new Vector3(0, 1));
                    if (System.Math.Abs(Dot(between, axis)) > a.Extent(axis) + b.Extent(axis))
                        return false;
                }
            return true;
        }

        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float worldRadius => radius * Mathf.Max(System.Math.Abs(transform.lossyScale.x), System.Math.Abs(transform.lossyScale.y));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal Vector2 halfSize => new Vector2(size.x * System.Math.Abs(transform.lossyScale.x) / 2, size.y * System.Math.Abs(transform.lossyScale.y) / 2);

        /// <summary>Half the box's width along an axis.</summary>
        internal float Extent(Vector3 axis)
        {
            Vector2 half = halfSize;
            return half.x * System.Math.Abs(Dot(transform.rotation * new Vector3(1, 0), axis))
                + half.y * System.Math.Abs(Dot(transform.rotation * new Vector3(0, 1), axis));
        }
    }
}
