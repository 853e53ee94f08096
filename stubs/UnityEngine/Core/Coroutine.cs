// Stand-in for UnityEngine.Coroutine and the yield instructions: what a coroutine waits for; PlayerLoopStandIn resumes it.
using System;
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
        internal string m_MethodName;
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

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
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

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                    m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil)
                    return true;
                m_WaitUntil = -1f;
                return false;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting => m_Predicate();
    }

    // Stand-in for UnityEngine.AsyncOperation: a background job a coroutine can wait for; the stand-in's jobs finish at once.
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public bool isDone => m_IsDone;
        public float progress => m_IsDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;

        event Action<AsyncOperation> m_Completed;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                    value(this);
                else
                    m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void SetDone()
        {
            if (m_IsDone)
                return;
            m_IsDone = true;
            m_Completed?.Invoke(this);
        }
    }
}
