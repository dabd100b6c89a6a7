// Stand-in for the engine (UnityEngine.AI): navigation without a baked mesh. Every point is on the mesh
// (SamplePosition gives it back), every path is complete and straight: an agent's simulated position moves
// towards its destination at its speed (3.5 a second) each frame, carrying the transform with it unless
// updatePosition is off, and turning it to face the way when updateRotation is on.
using UnityEngine;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        const float Speed = 3.5f;
        static NavMeshRunner runner;

        bool placed;
        Vector3 next, target;

        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

        void Place()
        {
            if (placed) return;
            placed = true;
            next = target = transform.position;
        }

        public Vector3 nextPosition { get { Place(); return next; } set { Place(); next = value; } }
        public Vector3 steeringTarget { get { return destination; } }
        public float remainingDistance { get { return Vector3.Distance(nextPosition, destination); } }

        public Vector3 destination
        {
            get { Place(); return target; }
            set
            {
                Place();
                target = value;
                if (runner == null)
                {
                    runner = new GameObject("NavMeshRunner").AddComponent<NavMeshRunner>();
                    Object.DontDestroyOnLoad(runner);
                }
            }
        }

        /// <summary>Puts the agent and its transform at the position, with no path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            placed = true;
            next = target = newPosition;
            transform.position = newPosition;
            return true;
        }

        internal void Step()
        {
            if (!placed) return;
            Vector3 from = next;
            next = Vector3.MoveTowards(next, target, Speed * Time.deltaTime);
            if (updatePosition) transform.position = next;
            Vector3 way = new Vector3(next.x - from.x, 0f, next.z - from.z);
            if (updateRotation && way.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(way);
        }
    }

    /// <summary>Moves the agents each frame.</summary>
    class NavMeshRunner : MonoBehaviour
    {
        void Update()
        {
            foreach (NavMeshAgent agent in FindObjectsOfType<NavMeshAgent>())
                if (agent.enabled) agent.Step();
        }
    }
}
