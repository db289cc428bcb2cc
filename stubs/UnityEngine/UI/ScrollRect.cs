// Stands in for the Unity engine: the UI ScrollRect; a drag moves its content and onValueChanged reports the normalized position.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        Vector2 m_PointerStartLocalCursor;
        Vector2 m_ContentStartPosition;
        Vector2 m_PrevPosition;
        Vector2 m_Velocity;
        bool m_Dragging;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        // 0 to 1 on each axis: where the view stands within the content (0 at the left or bottom).
        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null) return Vector2.zero;
                Rect view = viewRect.rect, content = ContentRectInView();
                Vector2 result = Vector2.zero;
                for (int axis = 0; axis < 2; axis++)
                {
                    float free = content.size[axis] - view.size[axis];
                    result[axis] = free <= 0f ? (view.min[axis] > content.min[axis] ? 1f : 0f) : (view.min[axis] - content.min[axis]) / free;
                }
                return result;
            }
        }

        Rect ContentRectInView()
        {
            Vector3 min = viewRect.InverseTransformPoint(m_Content.TransformPoint(m_Content.rect.min));
            Vector3 max = viewRect.InverseTransformPoint(m_Content.TransformPoint(m_Content.rect.max));
            return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
        }

        public virtual void StopMovement() { m_Velocity = Vector2.zero; }

        /// <summary>
        /// Scroll-wheel input is ignored in this stub, unlike Unity, whose OnScroll moves the
        /// content by the scroll delta times scrollSensitivity.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            // A null camera maps the cursor as on a screen-space overlay canvas, while Unity's
            // ScrollRect passes eventData.pressEventCamera here.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out Vector2 localCursor);
            // The content follows the cursor without any limit in this stub, while Unity's
            // ScrollRect clamps or rubber-bands it to the viewport according to its movementType.
            SetContentAnchoredPosition(m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
        }

        // Velocity follows the drag; after it, inertia carries the content on and slows it down.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime > 0f)
            {
                if (m_Dragging)
                    m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - m_PrevPosition) / deltaTime, deltaTime * 10f);
                else if (m_Inertia && m_Velocity != Vector2.zero)
                {
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
                    // Both axes stop together once the overall speed drops under 1, whereas
                    // Unity's ScrollRect decays and zeroes each axis on its own.
                    if (m_Velocity.magnitude < 1f) m_Velocity = Vector2.zero;
                    SetContentAnchoredPosition(m_Content.anchoredPosition + m_Velocity * deltaTime);
                }
                else
                    m_Velocity = Vector2.zero;
            }
            if (m_Content.anchoredPosition != m_PrevPosition) m_OnValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = m_Content.anchoredPosition;
        }
    }
}
