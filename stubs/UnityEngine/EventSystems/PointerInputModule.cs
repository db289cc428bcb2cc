// Stands in for the Unity engine: PointerInputModule, which keeps each pointer's event data.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (m_PointerData.TryGetValue(id, out data) || !create) return false;
            data = new PointerEventData(eventSystem) { pointerId = id };
            m_PointerData.Add(id, data);
            return true;
        }

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            bool created = GetPointerData(input.fingerId, out PointerEventData data, true);
            data.Reset();
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            if (created) data.position = input.position;
            data.delta = pressed ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            Raycast(data);
            return data;
        }

        /// <summary>
        /// Only mouse button 0 is read, and scrollDelta is never set. Unity's version tracks the
        /// left, right and middle buttons and reads the scroll wheel, so no right-click,
        /// middle-click or scroll event starts here.
        /// </summary>
        protected PointerEventData GetMousePointerEventData(out bool pressed, out bool released)
        {
            bool created = GetPointerData(kMouseLeftId, out PointerEventData data, true);
            data.Reset();
            Vector2 pos = Input.mousePosition;
            if (created) data.position = pos;
            data.delta = pos - data.position;
            data.position = pos;
            data.button = PointerEventData.InputButton.Left;
            pressed = Input.GetMouseButtonDown(0);
            released = Input.GetMouseButtonUp(0);
            Raycast(data);
            return data;
        }

        void Raycast(PointerEventData data)
        {
            var results = new List<RaycastResult>();
            if (eventSystem != null) eventSystem.RaycastAll(data, results);
            data.pointerCurrentRaycast = FindFirstRaycast(results);
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            return m_PointerData.TryGetValue(pointerId, out PointerEventData data) && data.pointerEnter != null;
        }

        protected void RemovePointerData(PointerEventData data) { m_PointerData.Remove(data.pointerId); }

        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            // Unity sends no target here while the cursor is locked; this stub does not check the
            // cursor.
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }

        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            // Unity also leaves drags alone while the cursor is locked; this stub does not check
            // the cursor.
            if (pointerEvent.pointerDrag == null || !pointerEvent.IsPointerMoving()) return;
            if (!pointerEvent.dragging)
            {
                float threshold = eventSystem == null ? 10 : eventSystem.pixelDragThreshold;
                if (pointerEvent.useDragThreshold && (pointerEvent.pressPosition - pointerEvent.position).sqrMagnitude < threshold * threshold) return;
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                pointerEvent.dragging = true;
            }
            if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;
            }
            ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }
    }
}
