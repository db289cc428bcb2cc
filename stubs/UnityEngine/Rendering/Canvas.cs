// Stands in for the Unity engine: Canvas, the root of a UI tree; it keeps its settings and draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases() { }
    }
}
