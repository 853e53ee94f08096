// Stand-in for UnityEngine.MonoBehaviour: a scripted component; the player loop sends it Unity's messages, runs its coroutines and Invokes.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Live;
        internal bool m_Started;
        internal Messages m_Messages;

        internal override void Activated()
        {
            if (!m_Awoken) {
                m_Awoken = true;
                m_Messages = Messages.For(GetType());
                PlayerLoopStandIn.Register(this);
                Messages.Call(this, m_Messages.Awake);
            }
            if (m_Enabled && !m_Live && !m_Destroyed && m_GameObject.activeInHierarchy) {
                m_Live = true;
                Messages.Call(this, m_Messages.OnEnable);
            }
        }

        internal override void Deactivated()
        {
            if (m_Live) {
                m_Live = false;
                Messages.Call(this, m_Messages.OnDisable);
            }
            PlayerLoopStandIn.StopCoroutines(this, null);
        }

        internal override void EnabledChanged()
        {
            if (m_Enabled) {
                if (m_Awoken && !m_Live && !m_Destroyed && m_GameObject.activeInHierarchy) {
                    m_Live = true;
                    Messages.Call(this, m_Messages.OnEnable);
                }
            } else if (m_Live) {
                m_Live = false;
                Messages.Call(this, m_Messages.OnDisable);
            }
        }

        internal override void Destroyed()
        {
            if (m_Awoken)
                Messages.Call(this, m_Messages.OnDestroy);
            PlayerLoopStandIn.StopCoroutines(this, null);
            PlayerLoopStandIn.CancelInvokes(this, null);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new System.NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoopStandIn.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = Messages.Find(GetType(), methodName);
            if (method == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            if (routine == null)
                return null;
            var co = StartCoroutine(routine);
            if (co != null)
                co.m_MethodName = methodName;
            return co;
        }

        public void StopCoroutine(IEnumerator routine) { PlayerLoopStandIn.StopCoroutines(this, co => co.m_Routine == routine); }
        public void StopCoroutine(Coroutine routine) { PlayerLoopStandIn.StopCoroutines(this, co => co == routine); }
        public void StopCoroutine(string methodName) { PlayerLoopStandIn.StopCoroutines(this, co => co.m_MethodName == methodName); }
        public void StopAllCoroutines() { PlayerLoopStandIn.StopCoroutines(this, null); }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) { PlayerLoopStandIn.AddInvoke(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoopStandIn.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoopStandIn.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { PlayerLoopStandIn.CancelInvokes(this, methodName); }
    }
}
