// Stands in for the Unity engine: the things a coroutine can wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        // True while the coroutine that yielded this must still wait; waitStart is Time.time when it yielded.
        internal virtual bool KeepWaiting(float waitStart) { return false; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }

        internal override bool KeepWaiting(float waitStart) { return Time.time < waitStart + m_Seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    // A running coroutine: the stack of nested enumerators and what its top one waits on.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitStart;
        internal int m_WaitFrame;
        internal bool m_Done;

        internal override bool KeepWaiting(float waitStart) { return !m_Done; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;

        public int priority { get; set; }

        internal override bool KeepWaiting(float waitStart) { return !isDone; }
    }
}
