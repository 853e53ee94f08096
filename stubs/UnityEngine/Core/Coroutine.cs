// Stand-in for UnityEngine.Coroutine and the yield instructions: what a coroutine waits for; PlayerLoopStandIn resumes it.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal object m_Wait;
        internal int m_YieldFrame;
        internal float m_ResumeAt;
        internal Coroutine m_Nested;
        internal Coroutine m_Waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A yield instruction the coroutine waits on while keepWaiting is true (checked once a frame).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    // Stand-in for UnityEngine.AsyncOperation: a background job a coroutine can wait for; the stand-in's jobs finish at once.
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public bool isDone => m_IsDone;
        /// <summary>
        /// Only 0 or 1 in this stub; Unity also reports values in between.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;

        internal void SetDone() { m_IsDone = true; }
    }
}
