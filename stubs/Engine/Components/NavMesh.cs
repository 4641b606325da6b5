// Stand-in for the Unity engine (5.3 API, namespace UnityEngine): NavMesh, NavMeshPath, NavMeshHit and NavMeshAgent.
// There is no baked mesh: every point is on the mesh, a path is the straight line from start to end, and an agent
// moves its transform along its path at its speed each frame.
using System;

namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
        public float distance { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_corners = new Vector3[0];
        public Vector3[] corners => (Vector3[])m_corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// The result is a straight two-corner path that is always complete, and areaMask is
        /// ignored. Unity follows the baked mesh and can return a partial path or false.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>
        /// maxDistance and areaMask are ignored, and the hit is the source point itself. Unity
        /// returns the nearest mesh point within maxDistance, or false when there is none.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true, distance = 0f };
            return true;
        }

        // The built-in areas; other names are unknown (-1).
        public static int GetNavMeshLayerFromName(string layerName) =>
            layerName == "Walkable" ? 0 : layerName == "Not Walkable" ? 1 : layerName == "Jump" ? 2 : -1;
    }

    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_Acceleration = 8f;
        [SerializeField] float m_AngularSpeed = 120f;
        [SerializeField] float m_StoppingDistance;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] bool m_AutoRepath = true;
        [SerializeField] int m_AvoidancePriority = 50;
        [SerializeField] ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        [SerializeField] bool m_UpdateRotation = true;

        [NonSerialized] Vector3[] m_corners = new Vector3[0];
        [NonSerialized] int m_next;
        [NonSerialized] bool m_stopped;
        [NonSerialized] Vector3 m_destination;
        [NonSerialized] Vector3 m_velocity;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public float acceleration { get => m_Acceleration; set => m_Acceleration = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public bool autoRepath { get => m_AutoRepath; set => m_AutoRepath = value; }
        public int avoidancePriority { get => m_AvoidancePriority; set => m_AvoidancePriority = value; }
        public ObstacleAvoidanceType obstacleAvoidanceType { get => m_ObstacleAvoidanceType; set => m_ObstacleAvoidanceType = value; }
        public bool updateRotation { get => m_UpdateRotation; set => m_UpdateRotation = value; }
        public Vector3 velocity { get => m_velocity; set => m_velocity = value; }
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool hasPath => m_corners != null && m_corners.Length > 0;
        public Vector3 destination { get => hasPath ? m_destination : transform.position; set => SetDestination(value); }

        // Distance left along the path (0 without a path).
        public float remainingDistance
        {
            get
            {
                if (!hasPath || m_next >= m_corners.Length) return 0f;
                float d = Vector3.Distance(transform.position, m_corners[m_next]);
                for (int i = m_next + 1; i < m_corners.Length; i++) d += Vector3.Distance(m_corners[i - 1], m_corners[i]);
                return d;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!Usable("SetDestination")) return false;
            // The path is set at once as a straight line from the current position. In Unity the
            // path is computed over the following frames, and pathPending is true until then.
            m_corners = new[] { transform.position, target };
            m_next = 1;
            m_destination = target;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!Usable("SetPath")) return false;
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.m_corners.Length == 0) { ResetPath(); return false; }
            m_corners = (Vector3[])path.m_corners.Clone();
            m_next = 0;
            m_destination = m_corners[m_corners.Length - 1];
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!Usable("Warp")) return false;
            transform.position = newPosition;
            ResetPath();
            m_velocity = Vector3.zero;
            return true;
        }

        public void Stop() => Stop(false);
        public void Stop(bool stopUpdates)
        {
            m_stopped = true;
            m_velocity = Vector3.zero;
        }
        public void Resume() => m_stopped = false;

        void ResetPath()
        {
            m_corners = new Vector3[0];
            m_next = 0;
        }

        bool Usable(string call)
        {
            if (isActiveAndEnabled) return true;
            Debug.LogError("\"" + call + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        // Called by the engine each frame while the agent is active and enabled: walks the path at speed, halting
        // stoppingDistance short of its end, and turns toward the heading at angularSpeed (degrees per second).
        internal void Update()
        {
            float dt = Time.deltaTime;
            if (m_stopped || !hasPath || dt <= 0f) { m_velocity = Vector3.zero; return; }
            Vector3 start = transform.position, pos = start;
            // The agent moves at full speed from the first frame. Acceleration, radius, avoidance
            // priority and obstacle avoidance have no effect here, whereas Unity's agent speeds up
            // gradually and steers around other agents.
            float step = Mathf.Min(m_Speed * dt, Mathf.Max(0f, remainingDistance - m_StoppingDistance));
            while (step > 0f && m_next < m_corners.Length)
            {
                float d = Vector3.Distance(pos, m_corners[m_next]);
                if (d <= step) { pos = m_corners[m_next++]; step -= d; }
                else { pos = Vector3.MoveTowards(pos, m_corners[m_next], step); step = 0f; }
            }
            m_velocity = (pos - start) / dt;
            transform.position = pos;
            Vector3 heading = new Vector3(pos.x - start.x, 0f, pos.z - start.z);
            if (m_UpdateRotation && heading.sqrMagnitude > 0f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(heading), m_AngularSpeed * dt);
        }
    }
}
