using UnityEngine;
using UnityEngine.EventSystems;


namespace Melvezo
{
    /// <summary>
    /// SUF based UI object.
    ///
    /// UI class behaves like a node of Scene Unity Framework.
    /// that means, all generic Dispatch calls starts from Canvas of the UI class.
    /// </summary>
    public class UnityUIComponent : UIBehaviour
    {
        public bool Dispatch(MessageBase msg, object filter)
        {
            // A null receiver is passed. The target dispatcher comes from this object's
            // NodeForwardComponent, or the global one if there is none.
            return nodeForwarder.Dispatch(null, msg, filter);
        }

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
            // nodeDispatcher exists only if a DispatcherNodeComponent was on this same GameObject
            // at initialization.
            if (nodeDispatcher == null){
                Debug.LogWarning("UnityComponent.InnerDispatch(): No DispatcherNodeComponent exists: " + transform.GetFullName());
                return false;
            }
            return nodeDispatcher.Dispatch(null, msg, filter);
        }

        //////////////////////////////////////////////////////////////////////////
        //

        // you must call base callback.
        // do NOT call 'awake' instead.
        protected override void Awake()
        {
            // Both Awake and OnEnable reach Initialize, and the isInitialized guard keeps it to
            // one run.
            Initialize();
        }

        // you must call base callback.
        // do NOT call 'enable' instead.
        protected override void OnEnable()
        {
            Initialize();
        }

        // you must call base callback.
        // do NOT call 'destroy' instead.
        protected override void OnDestroy()
        {
            Cleanup();
        }

        void Initialize()
        {
            if (isInitialized)
                return;

            GameSystem.Inject(this);

            // Only this GameObject is searched, not its parents.
            var nodeCompo = GetComponent<DispatcherNodeComponent>();
            if (nodeCompo != null)
                nodeDispatcher = nodeCompo.Dispatcher;

            // Local registration uses dispatchFlag true and global registration does not. Cleanup
            // mirrors both.
            if (nodeDispatcher != null)
                nodeDispatcher.RegisterMethods(this, dispatchFlag: true);

            GameSystem.Dispatcher.RegisterMethods(this);
            // Dispatch depends on this Setup. Until then, it falls back to the global dispatcher
            // and logs an error.
            nodeForwarder.Setup(this);

            isInitialized = true;
        }

        void Cleanup()
        {
            if (!isInitialized)
                return;

            // When GameSystem is no longer initialized, unregistering is skipped and only the flag
            // is reset.
            if (GameSystem.IsInitialized){
                GameSystem.Dispatcher.UnregisterMethods(this);

                if (nodeDispatcher != null)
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
