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
            PlayerLoopStandIn.StopCoroutines(this);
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
            PlayerLoopStandIn.StopCoroutines(this);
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
    }
}
