// Stands in for the Unity engine: Selectable, the base of the UI controls, with its interactable flag and pointer states.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        /// <summary>
        /// This stays null unless it is assigned, while Unity's Selectable fills an empty target
        /// graphic in Awake with the Graphic on its own object.
        /// </summary>
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;

        bool m_IsPointerInside;
        bool m_IsPointerDown;
        SelectionState m_CurrentState;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }

        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }


        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                // Turning interactable off leaves any EventSystem selection as it is, while
                // Unity's setter clears the selection when it is this object.
                if (m_Interactable == value) return;
                m_Interactable = value;
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState { get { return m_CurrentState; } }

        // A CanvasGroup above that is not interactable makes the control so too, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            OnSetProperty();
        }

        protected override void OnDisable()
        {
            m_IsPointerInside = m_IsPointerDown = false;
            DoStateTransition(SelectionState.Normal, true);
            base.OnDisable();
        }

        void OnSetProperty() { UpdateSelectionState(); DoStateTransition(m_CurrentState, true); }

        void UpdateSelectionState()
        {
            if (!IsInteractable()) m_CurrentState = SelectionState.Disabled;
            else if (m_IsPointerDown && m_IsPointerInside) m_CurrentState = SelectionState.Pressed;
            else if (m_IsPointerInside) m_CurrentState = SelectionState.Highlighted;
            else m_CurrentState = SelectionState.Normal;
        }

        void EvaluateAndTransitionToSelectionState() { UpdateSelectionState(); DoStateTransition(m_CurrentState, false); }

        // The look of a state is not drawn here; subclasses change their own parts.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Pressing selects nothing here, unlike Unity, whose OnPointerDown also makes this the
            // EventSystem's selected object when it is interactable and navigation is not None.
            m_IsPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_IsPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_IsPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_IsPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }
    }
}
