/*
 * Forwards Unity animation events raised on this object to a receiver. OnEvent fills one static
 * Happend message shared by every instance with the event and this GameObject, passes it to
 * Deliver, then clears both fields.
 */
namespace Melvezo
{
    using UnityEngine;

    [AddComponentMenu("SUF/Assistant/AnimEventAssistant")]
    public class AnimEventAssistant : UnityAssistantBase
    {
        private static Happend happendMsg = new Happend();

        private void OnEvent(UnityEngine.AnimationEvent evt)
        {
            happendMsg.Event = evt;
            happendMsg.GameObj = base.gameObject;
            this.Deliver(happendMsg);
            // Clearing drops the references, so the shared static message does not keep the event
            // or object alive between calls.
            happendMsg.Event = null;
            happendMsg.GameObj = null;
        }

        public static bool SetReceiver(GameObject obj, object receiver)
        {
            return UnityAssistantBase.SetReceiver<AnimEventAssistant>(obj.transform, receiver);
        }

        public static bool SetReceiver(Component compo, object receiver)
        {
            return UnityAssistantBase.SetReceiver<AnimEventAssistant>(compo, receiver);
        }

        public class Happend : MessageBase
        {
            public UnityEngine.AnimationEvent Event;
            public GameObject GameObj;
        }
    }
}
