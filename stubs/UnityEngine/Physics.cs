// Stand-in for Unity physics, only as far as the game needs: Physics2D.OverlapPoint over enabled
// BoxCollider2D bounds and a layer mask; for the sample, box colliders, Physics.SphereCastAll
// against them, and a Rigidbody whose velocity moves it each fixed step (no gravity, no contacts).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public virtual Bounds bounds => new Bounds((Vector3)(Vector2)transform.position, Vector3.zero);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.localScale;
                // These bounds ignore the transform's rotation and any collider offset; Unity's
                // bounds are the axis-aligned box around the rotated and offset collider.
                return new Bounds(transform.position, new Vector3(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y), 0f));
            }
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (GameObject go in World.GameObjects.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider2D col in go.GetComponents<Collider2D>())
                {
                    Bounds b = col.bounds;
                    if (col.enabled && point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y) return col;
                }
            }
            return null;
        }
    }

    public enum ForceMode { Impulse }

    public enum QueryTriggerInteraction { Ignore }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract Vector3 ClosestPoint(Vector3 p);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            // The box is treated as axis-aligned, so the transform's rotation is ignored; Unity
            // finds the closest point on the rotated box.
            Vector3 half = Vector3.Scale(size, transform.localScale) * 0.5f;
            Vector3 c = transform.position + center;
            return new Vector3(Mathf.Clamp(p.x, c.x - half.x, c.x + half.x), Mathf.Clamp(p.y, c.y - half.y, c.y + half.y), Mathf.Clamp(p.z, c.z - half.z, c.z + half.z));
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 linearVelocity;

        public Vector3 position => transform.position;

        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force / mass;
    }

    public static class Physics
    {
        private const int Samples = 32;

        // The sphere moves along the ray in small steps; a collider is hit at the first step where
        // it lies within the radius, its normal pointing from the contact to the sphere's centre.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (GameObject go in World.GameObjects.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider col in go.GetComponents<Collider>())
                {
                    if (!col.enabled || col.isTrigger) continue;
                    for (int i = 0; i <= Samples; i++)
                    {
                        Vector3 c = origin + dir * (maxDistance * i / Samples);
                        Vector3 contact = col.ClosestPoint(c);
                        if ((c - contact).magnitude > radius) continue;
                        Vector3 normal = i == 0 ? -dir : (c - contact).normalized;
                        hits.Add(new RaycastHit { collider = col, normal = normal });
                        break;
                    }
                }
            }
            return hits.ToArray();
        }

        internal static void Simulate(float dt)
        {
            foreach (GameObject go in World.GameObjects.ToArray())
            {
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb != null && go.activeInHierarchy) go.transform.position += rb.linearVelocity * dt;
            }
        }
    }
}
