// Stands in for the Unity engine: BaseEventData, the data of an event-system event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        protected EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public bool used { get; private set; }

        public void Use() { used = true; }

        public void Reset() { used = false; }

        public BaseInputModule currentInputModule { get { return m_EventSystem == null ? null : m_EventSystem.currentInputModule; } }
    }
}
