// Stands in for the Unity engine: Animator and its controller types; an animator keeps its parameters and the state asked for and animates nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object { }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }

        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return isActiveAndEnabled; } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        // Without a controller (missing art), a trigger leads to the state of its name, as the missing controller's one transition.
        // A form's missing Show clip lasts a second (on unscaled time, as forms animate) and ends with its animation event,
        // EnableForm, sent to the form (a blank's animator is a child of the object that the art's animator is on).
        public void SetTrigger(int id)
        {
            m_Parameters[id] = true;
            if (runtimeAnimatorController != null) return;
            m_States[0] = new AnimatorStateInfo { m_Hash = id };
            MonoBehaviour owner = id == StringToHash("Show") ? GetComponentInParent<MonoBehaviour>() : null;
            if (owner != null) owner.StartCoroutine(ShowClipEnd(owner.gameObject, id));
        }

        IEnumerator ShowClipEnd(GameObject form, int state)
        {
            for (float end = Time.unscaledTime + 1f; Time.unscaledTime < end;) yield return null;
            if (isActiveAndEnabled && GetCurrentAnimatorStateInfo(0).fullPathHash == state) form.SendMessage("EnableForm", SendMessageOptions.DontRequireReceiver);
        }

        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Parameters.TryGetValue(id, out object v) && v is float f ? f : 0f; }

        // The state asked for becomes the current state of its layer at once.
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            m_States[layer < 0 ? 0 : layer] = new AnimatorStateInfo { m_Hash = stateNameHash, m_NormalizedTime = normalizedTime };
        }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) { Play(stateName, layer, normalizedTime); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return m_States.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : new AnimatorStateInfo();
        }


    }

    // An animator state's script; the animator here runs no states, so these are called by no one but their subclasses.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
