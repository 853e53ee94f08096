/*
 * Runs as a state machine behaviour on Animator states and reports state exits and clip completion
 * as messages. SetReceiver and SetPrintLog find the behaviour through the object's Animator with
 * GetBehaviour. They return false when either the Animator or the behaviour is missing, and they
 * configure only the instance GetBehaviour returns. OnStateEnter arms a threshold of one
 * normalized cycle, which OnStateUpdate compares against the state's normalized time. The private
 * Dispatch fills the shared static message with the animator, state names, hashes and layer before
 * sending it.
 */
namespace Melvezo
{
    using UnityEngine;

    [AddComponentMenu("SUF/Assistant/MechanimStateAssistant")]
    public class MechanimStateAssistant : StateMachineBehaviour
    {
        [HideInInspector]
        public object MessageReceiver;
        /// <summary>
        /// When no receiver is set, true makes Dispatch fall back to msg.Dispatch without a target;
        /// false drops the message.
        /// </summary>
        public bool AlwaysDispatching;
        public bool PrintLog;
        private static Exited exitedMsg = new Exited();
        private static ClipCompleted clipCompletedMsg = new ClipCompleted();
        /// <summary>
        /// Normalized-time threshold for the next ClipCompleted. It is 1 on entry and is raised by
        /// 1 per completed loop. Once a non-looping clip completes, it becomes the largest float.
        /// </summary>
        private float t;

        public static bool SetPrintLog(GameObject gameObj, bool value)
        {
            return SetPrintLog(gameObj.transform, value);
        }

        public static bool SetPrintLog(Component compo, bool value)
        {
            Animator component = compo.GetComponent<Animator>();
            if (component == null)
            {
                return false;
            }
            MechanimStateAssistant assistant = component.GetBehaviour<MechanimStateAssistant>();
            if (assistant == null)
            {
                return false;
            }
            assistant.PrintLog = value;
            return true;
        }

        public static bool SetReceiver(GameObject gameObj, object receiver)
        {
            return SetReceiver(gameObj.transform, receiver);
        }

        public static bool SetReceiver(Component compo, object receiver)
        {
            Animator component = compo.GetComponent<Animator>();
            if (component == null)
            {
                return false;
            }
            MechanimStateAssistant assistant = component.GetBehaviour<MechanimStateAssistant>();
            if (assistant == null)
            {
                return false;
            }
            assistant.MessageReceiver = receiver;
            return true;
        }

        /// <summary>
        /// Both clear the receiver reference, so this instance stops targeting it.
        /// </summary>
        private void OnDespawn()
        {
            this.MessageReceiver = null;
        }

        private void OnDestroy()
        {
            this.MessageReceiver = null;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo info, int layerIndex)
        {
            this.t = 1f;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo info, int layerIndex)
        {
            this.Dispatch(exitedMsg, animator, layerIndex, info.fullPathHash, info.shortNameHash);
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo info, int layerIndex)
        {
            if (this.t <= info.normalizedTime)
            {
                this.Dispatch(clipCompletedMsg, animator, layerIndex, info.fullPathHash, info.shortNameHash);
                // For a looping state, normalizedTime counts cycles, so thresholds 1, 2, 3 fire
                // once per loop; normalizedTime 1.02 fires and moves t to 2. For a non-looping
                // state, t becomes the largest float and never fires again until OnStateEnter
                // resets it to 1.
                this.t = info.loop ? (this.t + 1f) : 3.402823E+38f;
            }
        }

        private void Dispatch(MessageBase msg, Animator animator, int layerIndex, int fullStateHash, int stateHash)
        {
            msg.Animator = animator;
            // Names are resolved from the hashes on each dispatch, so receivers can match by name
            // with IsState or IsFullState.
            msg.FullStateName = animator.GetHashName(fullStateHash);
            msg.StateName = animator.GetHashName(stateHash);
            msg.FullStateHash = fullStateHash;
            msg.StateHash = stateHash;
            msg.LayerIndex = layerIndex;
            if (this.MessageReceiver != null)
            {
                msg.DispatchTo(this.MessageReceiver, null);
            }
            else if (this.AlwaysDispatching)
            {
                msg.Dispatch(null);
            }
            // Only the Animator reference is cleared. Names, hashes and layer stay on the shared
            // static message until the next dispatch overwrites them.
            msg.Animator = null;
        }

        public class MessageBase : Melvezo.MessageBase
        {
            public Animator Animator;
            public string FullStateName;
            public string StateName;
            public int FullStateHash;
            public int StateHash;
            public int LayerIndex;

            public bool IsFullState(string fullStateName)
            {
                return (this.FullStateName == fullStateName);
            }

            public bool IsState(string stateName)
            {
                return (this.StateName == stateName);
            }
        }

        public class Exited : MessageBase
        {
        }

        public class ClipCompleted : MessageBase
        {
        }
    }
}
