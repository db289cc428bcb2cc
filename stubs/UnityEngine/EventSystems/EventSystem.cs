// Stands in for the Unity engine: EventSystem, which runs its input module each frame and finds the UI under a pointer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;

        public BaseInputModule currentInputModule { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // The first active and enabled module runs; Unity's event system also ticks every
            // module and tracks application focus.
            currentInputModule = null;
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                if (module.isActiveAndEnabled) { currentInputModule = module; break; }
            if (currentInputModule != null) currentInputModule.Process();
        }

        // Every raycast target graphic whose rect holds the pointer, the topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity asks each raycaster component (graphic, physics and others), but this stub
            // tests only active graphics, with no camera. Colliders are never hit, and a canvas
            // seen through a camera is tested as if it were an overlay.
            raycastResults.Clear();
            var hits = new List<Graphic>();
            foreach (Graphic g in Graphic.s_Active)
            {
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                CanvasRenderer cr = g.GetComponent<CanvasRenderer>();
                if (cr != null && cr.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null)) continue;
                if (g.Raycast(eventData.position, null)) hits.Add(g);
            }
            hits.Sort((a, b) => CompareDepth(b.transform, a.transform));
            for (int i = 0; i < hits.Count; i++)
                raycastResults.Add(new RaycastResult { gameObject = hits[i].gameObject, depth = hits.Count - i, screenPosition = eventData.position });
        }

        // Drawing order: a canvas's sortingOrder first, then the order of the hierarchy (later is on top).
        static int CompareDepth(Transform a, Transform b)
        {
            int order = SortingOrder(a).CompareTo(SortingOrder(b));
            if (order != 0) return order;
            List<int> pa = Path(a), pb = Path(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
                if (pa[i] != pb[i]) return pa[i].CompareTo(pb[i]);
            return pa.Count.CompareTo(pb.Count);
        }

        static int SortingOrder(Transform t)
        {
            Canvas canvas = t.GetComponentInParent<Canvas>();
            return canvas == null ? 0 : canvas.sortingOrder;
        }

        static List<int> Path(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerInputModule.kMouseLeftId); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return currentInputModule != null && currentInputModule.IsPointerOverGameObject(pointerId);
        }
    }
}
