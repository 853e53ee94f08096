using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// as a convenient GameObject.AddComponent<SUF.ScriptUF.UnityComponent>().
    /// an alternative: SUF.GameSystem.Inject()}, {SUF.GameSystem.Dispatch}
    /// 
    /// you must call Awake() or OnDestroy() of base class.
    /// </summary>
    public class UnityComponent : MonoBehaviour
    {
        /// <summary>
        /// uses GameSystem.Dispatch() to sends a message to non-suf components.
        /// </summary>
        public bool Dispatch(MessageBase msg, object filter)
        {
            // A null receiver is passed. The target dispatcher comes from this object's
            // NodeForwardComponent, or the global one if there is none.
            return nodeForwarder.Dispatch(null, msg, filter);
        }

        /// <summary>
        /// uses GameSystem.Dispatch() to sends a message to non-suf components.
        /// </summary>
        public bool DispatchTo(object receiver, MessageBase msg, object filter)
        {
            return nodeForwarder.Dispatch(receiver, msg, filter);
        }

        /// <summary>
        /// dispatches a message into this gameobject.
        /// a receiver of the message is defined by the behaviour of the GetTargetNode().
        /// </summary>
        public bool InnerDispatch(MessageBase msg, object filter)
        {
            // nodeDispatcher is set only if a DispatcherNodeComponent was on this same GameObject
            // when Initialize ran.
            if (nodeDispatcher == null){
                Debug.LogWarning("UnityComponent.InnerDispatch(): No DispatcherNodeComponent exists: " + transform.GetFullName());
                return false;
            }
            return nodeDispatcher.Dispatch(null, msg, filter);
        }

        //////////////////////////////////////////////////////////////////////////
        //

        // you must call base callback.
        protected virtual void Awake()
        {
            // Both Awake and OnEnable call Initialize, and the isInitialized guard makes it run
            // once. Re-enabling does nothing, because Cleanup runs only on destroy.
            Initialize();
        }

        // you must call base callback.
        protected virtual void OnEnable()
        {
            Initialize();
        }

        // you MUST call base callback.
        protected virtual void OnDestroy()
        {
            Cleanup();
        }

        void Initialize()
        {
            if (isInitialized)
                return;

            GameSystem.Inject(this);

            // Only this GameObject is checked, never its parents.
            var nodeCompo = GetComponent<DispatcherNodeComponent>();
            if (nodeCompo != null)
                nodeDispatcher = nodeCompo.Dispatcher;

            // Registered on the local node with dispatchFlag true and on the global dispatcher
            // without it. Cleanup unregisters with the same flags.
            if(nodeDispatcher != null)
                nodeDispatcher.RegisterMethods(this, dispatchFlag: true);

            GameSystem.Dispatcher.RegisterMethods(this);
            // Until Setup runs, Dispatch logs an error and falls back to the global dispatcher.
            nodeForwarder.Setup(this);

            isInitialized = true;
        }

        void Cleanup()
        {
            if (!isInitialized)
                return;

            // If GameSystem is already gone, nothing is unregistered, but the flag is still reset.
            if (GameSystem.IsInitialized){
                // note:
                // unregistered methods from the local node or game system dispatcher
                GameSystem.Dispatcher.UnregisterMethods(this);

                if(nodeDispatcher != null)
                    nodeDispatcher.UnregisterMethods(this, dispatchFlag: true);

                GameSystem.Uninject(this);
            }

            isInitialized = false;
        }

        //////////////////////////////////////////////////////////////////////////
        //

        [System.NonSerialized]
        private bool isInitialized;

        private Dispatcher nodeDispatcher;
        private NodeForwarder nodeForwarder = new NodeForwarder();
    }
}
