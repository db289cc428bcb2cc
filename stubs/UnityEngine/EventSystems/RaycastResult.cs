// Stands in for the Unity engine: RaycastResult, one UI object under a pointer.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int depth;
        public Vector2 screenPosition;


        public void Clear() { this = default(RaycastResult); }
    }
}
