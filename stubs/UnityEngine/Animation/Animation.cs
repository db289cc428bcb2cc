// Stands in for the Unity engine: the legacy Animation component, AnimationClip and AnimationState; they keep which clip plays and animate nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;

        // Sampling poses the object; there are no curves here to pose it with.
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : 0f; }
            set { speed = value * length; }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();

        AnimationClip m_Clip;

        // A blank's default clip is the missing art's one, a second long.
        public AnimationClip clip { get { if (m_Clip == null && gameObject.m_IsBlank) m_Clip = new AnimationClip { name = "blank", length = 1f }; return m_Clip; } set { m_Clip = value; } }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state = m_States.Find(s => s.name == name);
                if (state == null && clip != null && clip.name == name) m_States.Add(state = new AnimationState(clip, name));
                if (state == null && gameObject.m_IsBlank) m_States.Add(state = new AnimationState(new AnimationClip { name = name, length = 1f }, name));   // a blank's missing clip, a second long
                return state;
            }
        }

        /// <summary>
        /// Nothing advances a state's time here, so a state stays enabled until stopped or
        /// replaced; in Unity a clip that doesn't loop stops at its end.
        /// </summary>
        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }

        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(PlayMode mode) { return Play(); }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            // Every other state stops whatever the mode; in Unity, StopSameLayer stops only those
            // on the same layer.
            foreach (AnimationState s in m_States) if (s != state) s.enabled = false;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        /// <summary>
        /// Switches at once, as Play does; Unity fades the weights over the fade length.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }

        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState state = this[animation];
            if (state == null) return;
            state.enabled = true;
            // Set at once; Unity moves the weight to targetWeight over fadeLength.
            state.weight = targetWeight;
        }

        // Nothing plays for long here, so a queued clip plays at once.
        public AnimationState PlayQueued(string animation)
        {
            AnimationState state = this[animation];
            if (state != null) state.enabled = true;
            return state;
        }

        public void Stop() { foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }

        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }

        public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }

        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }

        /// <summary>
        /// Poses nothing; Unity applies the current states to the object.
        /// </summary>
        public void Sample() { }


        public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }


        public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States).GetEnumerator(); }
    }
}
