// Stand-in for UnityEngine's physics: Ray, Plane, RaycastHit, Physics.Raycast against box and sphere colliders, trigger messages between overlapping colliders, BoxCollider and HingeJoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        internal readonly Vector3 origin;
        internal readonly Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        private readonly Vector3 _normal;
        private readonly float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        /// <summary>True when the ray meets the plane in front of its origin; enter is the distance along the ray (0 when parallel).</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }

            enter = (-Vector3.Dot(ray.origin, _normal) - _distance) / along;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        internal float distance;

        public Vector3 point { get; internal set; }

        public Collider collider { get; internal set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public class HingeJoint : Component
    {
        public bool useLimits;
        public JointLimits limits;
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        private static PhysicsRunner s_Runner;

        static Physics() => EngineLoop.Resetting += () => s_Touching.Clear();

        /// <summary>The nearest enabled box or sphere collider on an active object that the ray enters (not from inside), on a layer other than Ignore Raycast (2).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || c.gameObject.layer == 2 || !Intersect(c, ray, out Vector3 point)) continue;
                float d = Vector3.Distance(ray.origin, point);
                if (found && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = point, distance = d, collider = c };
                found = true;
            }

            return found;
        }

        private static bool Intersect(Collider c, Ray ray, out Vector3 point)
        {
            point = default;
            if (c is SphereCollider sphere)
            {
                Vector3 m = ray.origin - SphereCenter(sphere);
                float b = Vector3.Dot(m, ray.direction), r = SphereRadius(sphere);
                float outside = m.sqrMagnitude - r * r, disc = b * b - outside;
                if (outside <= 0f || b > 0f || disc < 0f) return false;
                point = ray.GetPoint(-b - (float)Math.Sqrt(disc));
                return true;
            }

            // Any collider that is neither a sphere nor a box is never hit in this stub, while
            // Unity also hits capsule, mesh and other colliders.
            if (!(c is BoxCollider box)) return false;
            Vector3 o = c.transform.InverseTransformPoint(ray.origin), dir = c.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
            float[] os = { o.x, o.y, o.z }, ds = { dir.x, dir.y, dir.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }

                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }

            if (enter < 0f || enter > exit) return false;
            point = c.transform.TransformPoint(o + dir * enter);
            return true;
        }

        private static Vector3 SphereCenter(SphereCollider s) => s.transform.TransformPoint(s.center);

        private static float SphereRadius(SphereCollider s)
        {
            Vector3 scale = s.transform.lossyScale;
            return s.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
        }

        /// <summary>Whether two colliders touch: exact when either is a sphere, by their world-aligned boxes when both are boxes.</summary>
        internal static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa) return ClosestPoint(b, SphereCenter(sa), out Vector3 pa) && Vector3.Distance(pa, SphereCenter(sa)) <= SphereRadius(sa);
            if (b is SphereCollider) return Overlap(b, a);
            if (!(a is BoxCollider ba) || !(b is BoxCollider bb)) return false;
            (Vector3 minA, Vector3 maxA) = WorldBox(ba);
            (Vector3 minB, Vector3 maxB) = WorldBox(bb);
            // For rotated boxes this compares the enclosing world-axis boxes, so two boxes whose
            // corners stay apart can still count as touching here, unlike Unity's exact test.
            return minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && minA.z <= maxB.z && minB.z <= maxA.z;
        }

        private static bool ClosestPoint(Collider c, Vector3 p, out Vector3 closest)
        {
            closest = p;
            if (c is SphereCollider s)
            {
                Vector3 center = SphereCenter(s), offset = p - center;
                float r = SphereRadius(s);
                if (offset.magnitude > r) closest = center + offset.normalized * r;
                return true;
            }

            if (!(c is BoxCollider box)) return false;
            Vector3 local = c.transform.InverseTransformPoint(p), half = box.size * 0.5f;
            closest = c.transform.TransformPoint(new Vector3(
                Mathf.Clamp(local.x, box.center.x - half.x, box.center.x + half.x),
                Mathf.Clamp(local.y, box.center.y - half.y, box.center.y + half.y),
                Mathf.Clamp(local.z, box.center.z - half.z, box.center.z + half.z)));
            return true;
        }

        private static (Vector3 min, Vector3 max) WorldBox(BoxCollider box)
        {
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = box.transform.TransformPoint(box.center + Vector3.Scale(box.size * 0.5f,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f)));
                min = new Vector3(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y), Math.Min(min.z, corner.z));
                max = new Vector3(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y), Math.Max(max.z, corner.z));
            }

            return (min, max);
        }

        /// <summary>Starts the per-frame trigger check once a collider exists.</summary>
        internal static void EnsureRunner()
        {
            // The runner is a real GameObject named "~Physics" in the scene, so object lookups can
            // return it, unlike Unity, where no such object exists.
            if (s_Runner == null) s_Runner = new GameObject("~Physics").AddComponent<PhysicsRunner>();
        }

        /// <summary>Sends OnTriggerEnter/OnTriggerExit(other) to both objects when a pair with a trigger starts or stops touching (no exit for a disabled or destroyed collider).</summary>
        internal static void SendTriggerMessages()
        {
            Collider[] all = Array.FindAll(Object.FindObjectsByType<Collider>(FindObjectsSortMode.None), c => c.enabled);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    // No Rigidbody is needed on either collider here, while Unity sends trigger
                    // messages only when at least one of the pair has one; OnTriggerStay is never
                    // sent in this stub.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }

            HashSet<(Collider, Collider)> before = s_Touching;
            s_Touching = now;
            foreach ((Collider a, Collider b) pair in now)
            {
                if (!before.Contains(pair)) Send(pair, "OnTriggerEnter");
            }

            foreach ((Collider a, Collider b) pair in before)
            {
                if (!now.Contains(pair) && Array.IndexOf(all, pair.a) >= 0 && Array.IndexOf(all, pair.b) >= 0) Send(pair, "OnTriggerExit");
            }
        }

        private static void Send((Collider a, Collider b) pair, string message)
        {
            Messages.Send(pair.a, message, true, pair.b);
            Messages.Send(pair.b, message, true, pair.a);
        }
    }

    internal class PhysicsRunner : MonoBehaviour
    {
        private void FixedUpdate() => Physics.SendTriggerMessages();
    }
}
