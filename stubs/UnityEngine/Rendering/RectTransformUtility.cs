// Stands in for the Unity engine: RectTransformUtility, screen and rect conversions for the UI (screen space is world space here).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        static Vector3 ToWorld(Vector2 screenPoint, Camera cam)
        {
            return cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 local = rect.InverseTransformPoint(ToWorld(screenPoint, cam));
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(ToWorld(screenPoint, cam));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
