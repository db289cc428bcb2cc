// Stands in for the Unity engine: MonoBehaviour, the script component with its messages, Invoke and coroutines.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;

        // Awake the first time, then OnEnable; called when the behaviour becomes active and enabled.
        internal void Activate()
        {
            if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineHost.RegisterBehaviour(this);
                Messages.Call(this, "Awake");
            }
            if (m_Enabled && !m_OnEnableCalled && !m_Destroyed && m_GameObject.activeInHierarchy)
            {
                m_OnEnableCalled = true;
                Messages.Call(this, "OnEnable");
            }
        }

        internal void Deactivate(bool objectDeactivated)
        {
            if (objectDeactivated) EngineHost.StopCoroutines(this, null);
            if (!m_OnEnableCalled) return;
            m_OnEnableCalled = false;
            Messages.Call(this, "OnDisable");
        }

        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time); }

        public void CancelInvoke() { EngineHost.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { EngineHost.CancelInvoke(this, methodName); }

        public bool IsInvoking() { return EngineHost.IsInvoking(this, null); }

        public bool IsInvoking(string methodName) { return EngineHost.IsInvoking(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            IEnumerator routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(this, c => c.m_Root == routine); }

        public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutines(this, c => c == routine); }

        public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, c => c.m_MethodName == methodName); }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }
    }
}
