/*
 * Reports visibility changes from Unity's renderer callbacks through one shared static Culled
 * message. Visible is false when the renderer is no longer seen by any camera and true when some
 * camera sees it. The message is not cleared afterwards because it holds only a bool.
 */
namespace Melvezo
{
    using UnityEngine;

    [AddComponentMenu("SUF/Assistant/CullAssistant")]
    public class CullAssistant : UnityAssistantBase
    {
        private static Culled culledMsg = new Culled();

        private void OnBecameInvisible()
        {
            culledMsg.Visible = false;
            this.Deliver(culledMsg);
        }

        private void OnBecameVisible()
        {
            culledMsg.Visible = true;
            this.Deliver(culledMsg);
        }

        public static bool SetReceiver(GameObject gameObj, object receiver)
        {
            return UnityAssistantBase.SetReceiver<CullAssistant>(gameObj.transform, receiver);
        }

        public static bool SetReceiver(Component compo, object receiver)
        {
            return UnityAssistantBase.SetReceiver<CullAssistant>(compo, receiver);
        }

        public class Culled : MessageBase
        {
            public bool Visible;
        }
    }
}
