// Stands in for the Unity engine: StandaloneInputModule, which turns touches and the mouse into UI events.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Unity's version also sends selection updates, navigation, submit and cancel events from
        /// the keyboard axes, and handles the right and middle mouse buttons. None of that happens
        /// here.
        /// </summary>
        public override void Process()
        {
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; ++i)
                {
                    PointerEventData data = GetTouchPointerEventData(Input.GetTouch(i), out bool pressed, out bool released);
                    ProcessTouchPress(data, pressed, released);
                    if (released) { RemovePointerData(data); continue; }
                    ProcessMove(data);
                    ProcessDrag(data);
                }
                return;
            }
            PointerEventData mouse = GetMousePointerEventData(out bool down, out bool up);
            ProcessTouchPress(mouse, down, up);
            ProcessMove(mouse);
            ProcessDrag(mouse);
        }

        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            GameObject current = pointerEvent.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;
                HandlePointerExitAndEnter(pointerEvent, current);
                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(current, pointerEvent, ExecuteEvents.pointerDownHandler);
                if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = current;
                // Unity raises clickCount when the same object is pressed again shortly after the
                // last press; here it is always 1, so double-clicks are never counted.
                pointerEvent.clickCount = 1;
                pointerEvent.clickTime = Time.unscaledTime;
                pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(current);
                if (pointerEvent.pointerDrag != null)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
            }
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
                if (pointerEvent.pointerPress != null && pointerEvent.pointerPress == clickHandler && pointerEvent.eligibleForClick)
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                // Unity sends a drop event to the object under the pointer before ending the drag;
                // this stub sends none.
                if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;
                pointerEvent.dragging = false;
                pointerEvent.pointerDrag = null;
                HandlePointerExitAndEnter(pointerEvent, null);
            }
        }
    }
}
