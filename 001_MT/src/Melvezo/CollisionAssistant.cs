/*
 * Relays Unity's 3D and 2D collision callbacks to a receiver as typed messages. Each of the six
 * callbacks puts the collision into its own static message instance, hands it to Deliver and then
 * clears the field. One object per message type is therefore reused by every CollisionAssistant,
 * and no collision reference outlives the call. 3D messages share MessageBase3D and 2D messages
 * share MessageBase2D, which differ only in the Collision type. The empty subclasses let a
 * receiver tell enter, stay and exit apart by type.
 */
namespace Melvezo
{
    using UnityEngine;

    [AddComponentMenu("SUF/Assistant/CollisionAssistant")]
    public class CollisionAssistant : UnityAssistantBase
    {
        /// <summary>
        /// These messages are static and shared by all instances. Reuse relies on each callback
        /// filling, delivering and clearing its message before another callback of the same kind
        /// runs.
        /// </summary>
        private static Enter enterMsg = new Enter();
        private static Exit exitMsg = new Exit();
        private static Stay stayMsg = new Stay();
        private static Enter2D enter2dMsg = new Enter2D();
        private static Exit2D exit2dMsg = new Exit2D();
        private static Stay2D stay2dMsg = new Stay2D();

        private void OnCollisionEnter(UnityEngine.Collision col)
        {
            enterMsg.Collision = col;
            this.Deliver(enterMsg);
            // Clearing drops the reference, so the shared static message does not keep the
            // collision object alive after delivery.
            enterMsg.Collision = null;
        }

        private void OnCollisionEnter2D(UnityEngine.Collision2D col)
        {
            enter2dMsg.Collision = col;
            this.Deliver(enter2dMsg);
            enter2dMsg.Collision = null;
        }

        private void OnCollisionExit(UnityEngine.Collision col)
        {
            exitMsg.Collision = col;
            this.Deliver(exitMsg);
            exitMsg.Collision = null;
        }

        private void OnCollisionExit2D(UnityEngine.Collision2D col)
        {
            exit2dMsg.Collision = col;
            this.Deliver(exit2dMsg);
            exit2dMsg.Collision = null;
        }

        private void OnCollisionStay(UnityEngine.Collision col)
        {
            stayMsg.Collision = col;
            this.Deliver(stayMsg);
            stayMsg.Collision = null;
        }

        private void OnCollisionStay2D(UnityEngine.Collision2D col)
        {
            stay2dMsg.Collision = col;
            this.Deliver(stay2dMsg);
            stay2dMsg.Collision = null;
        }

        public static bool SetReceiver(GameObject gameObj, object receiver)
        {
            return UnityAssistantBase.SetReceiver<CollisionAssistant>(gameObj.transform, receiver);
        }

        public static bool SetReceiver(Component compo, object receiver)
        {
            return UnityAssistantBase.SetReceiver<CollisionAssistant>(compo, receiver);
        }

        public class MessageBase2D : MessageBase
        {
            public UnityEngine.Collision2D Collision;
        }

        public class MessageBase3D : MessageBase
        {
            public UnityEngine.Collision Collision;
        }

        public class Enter : MessageBase3D
        {
        }

        public class Enter2D : MessageBase2D
        {
        }

        public class Exit : MessageBase3D
        {
        }

        public class Exit2D : MessageBase2D
        {
        }

        public class Stay : MessageBase3D
        {
        }

        public class Stay2D : MessageBase2D
        {
        }
    }
}
