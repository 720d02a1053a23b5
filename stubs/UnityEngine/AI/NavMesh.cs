// Stand-in for UnityEngine.AI: a NavMesh of flat walkable areas the host lays out, and agents that walk straight to their destination at their speed on virtual time.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        internal float distance;
        internal bool hit;

        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        private static readonly List<(Vector3 center, Vector2 size)> s_Areas = new List<(Vector3, Vector2)>();

        static NavMesh() => EngineLoop.Resetting += s_Areas.Clear;

        /// <summary>Host: adds a flat walkable rectangle at the height of center, size.x wide along x and size.y deep along z.</summary>
        public static void AddWalkableArea(Vector3 center, Vector2 size) => s_Areas.Add((center, size));

        /// <summary>The nearest NavMesh point to sourcePosition, if one lies within maxDistance (all areas are of one kind, so the mask is not consulted).</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            foreach ((Vector3 c, Vector2 s) in s_Areas)
            {
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, c.x - s.x * 0.5f, c.x + s.x * 0.5f), c.y, Mathf.Clamp(sourcePosition.z, c.z - s.y * 0.5f, c.z + s.y * 0.5f));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && (!hit.hit || d < hit.distance)) hit = new NavMeshHit { position = p, distance = d, hit = true };
            }

            return hit.hit;
        }
    }

    /// <summary>Placed on the NavMesh when enabled (if within 2 units of it, retried each frame until it is); paths are straight lines found at once, and it turns at once to face its motion.</summary>
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool isStopped;

        private bool _placed;
        private bool _hasPath;
        private Vector3 _next;
        private Vector3 _destination;

        public bool isOnNavMesh => _placed && isActiveAndEnabled;

        public float remainingDistance => Vector3.Distance(_next, _destination);

        public Vector3 destination => _destination;

        /// <summary>The agent's simulated position (the transform follows it only while updatePosition is on).</summary>
        public Vector3 nextPosition
        {
            get => _next;
            set
            {
                _next = value;
                if (updatePosition) transform.position = value;
            }
        }

        /// <summary>Heads for the NavMesh point nearest the target.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh || !NavMesh.SamplePosition(target, out NavMeshHit hit, float.PositiveInfinity, -1))
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }

            _destination = hit.position;
            _hasPath = true;
            return true;
        }

        /// <summary>Places the agent at the NavMesh point nearest its transform, with no path.</summary>
        private void Place()
        {
            _placed = NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 2f, -1);
            if (!_placed) return;
            _next = _destination = hit.position;
            _hasPath = false;
            if (updatePosition) transform.position = _next;
        }

        private void OnEnable() => Place();

        private void Update()
        {
            if (!_placed)
            {
                Place();
                return;
            }

            if (updatePosition) _next = transform.position;
            Vector3 before = _next;
            if (_hasPath && !isStopped)
            {
                Vector3 toGo = _destination - _next;
                float distance = toGo.magnitude, step = speed * Time.deltaTime;
                if (distance > stoppingDistance) _next = distance <= step ? _destination : _next + toGo * (step / distance);
                _hasPath = remainingDistance > stoppingDistance;
            }

            if (updatePosition) transform.position = _next;
            var heading = new Vector3(_next.x - before.x, 0f, _next.z - before.z);
            if (updateRotation && heading.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(heading);
        }
    }
}
