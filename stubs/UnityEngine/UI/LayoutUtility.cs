// Stands in for the Unity engine: LayoutUtility, the min and preferred sizes of a UI object (from its layout group, LayoutElement or Text).
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        /// <summary>
        /// Sources are combined by taking the largest, unlike Unity, where the element with the
        /// highest layoutPriority decides each size.
        /// </summary>
        public static float GetMinSize(RectTransform rect, int axis)
        {
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            float size = group != null && group.enabled ? group.TotalMin(axis) : 0f;
            LayoutElement le = rect.GetComponent<LayoutElement>();
            if (le == null || !le.enabled || le.ignoreLayout) return size;
            return Mathf.Max(size, axis == 0 ? le.minWidth : le.minHeight);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float size = GetMinSize(rect, axis);
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) size = Mathf.Max(size, group.TotalPreferred(axis));
            Text text = rect.GetComponent<Text>();
            if (text != null && text.enabled) size = Mathf.Max(size, axis == 0 ? text.preferredWidth : text.preferredHeight);
            LayoutElement le = rect.GetComponent<LayoutElement>();
            if (le != null && le.enabled && !le.ignoreLayout) size = Mathf.Max(size, axis == 0 ? le.preferredWidth : le.preferredHeight);
            return size;
        }
    }
}
