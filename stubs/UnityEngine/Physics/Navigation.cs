// Stands in for the Unity engine: navigation; there is no baked navmesh here, so a path runs straight from the agent to the target.
namespace UnityEngine
{
    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }

        public bool SetDestination(Vector3 target) { destination = target; return true; }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.corners = new[] { transform.position, targetPosition };
            return true;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public NavMeshObstacleShape shape { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }
}
