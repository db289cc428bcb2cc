// Stands in for the Unity engine: BaseInputModule, the base of the modules that turn input into UI events.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates)
                if (r.gameObject != null) return r;
            return new RaycastResult();
        }

        // Sends exit to the objects the pointer left and enter to those it came into, up to their common parent.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            GameObject old = currentPointerData.pointerEnter;
            if (old == newEnterTarget) return;
            for (Transform t = old == null ? null : old.transform; t != null; t = t.parent)
            {
                if (newEnterTarget != null && newEnterTarget.transform.IsChildOf(t)) break;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget == null ? null : newEnterTarget.transform; t != null; t = t.parent)
            {
                if (old != null && old.transform.IsChildOf(t)) break;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
            }
        }
    }
}
