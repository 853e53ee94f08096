using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// 메시지 발송 대상을 컨트롤합니다.
    /// UnityComponent.Dispatch() 를 사용하여 메시지를 전송했을때, 수신대상 컴포넌트를 출처로 역참조합니다.
    /// </summary>
    /// ex)
    /// A|Node1
    ///  +-B             => A.OnMsg(msg)
    ///  +-Node2
    ///    +-[C with NodeForward<Node1>]
    ///    |   D|Node3  => A.OnMsg(msg)  // 최상위 Node인 A에게 메시지를 보낸다.
    ///     \+-[E with NodeForward<Node3>]
    ///        +-F  => D.OnMsg(msg)      // 가장 가까운 Node3 인 D에게 메시지를 보낸다.
    /// 
    /// A|Node1(DispatcherNodeComponent)
    ///  +-B
    ///  +-Node2(DispatcherNodeComponent)
    ///    +-C
    ///    |   D|Node3(DispatcherNodeComponent, NodeForwardComponent)   => D.OnMsg(msg)
    ///     \+-E
    ///    |   F|Node3(NodeForwardComponent)                            => A.OnMsg(msg)  // 최상위 Node인 Node1에게 메시지를 보낸다.
    ///     \+-[G with NodeForward<Node4(not exists)>]                  => OnMsg(msg)    // 존재하지 않는 Node는 전역으로 메시지를 보낸다.

    [DisallowMultipleComponent]
    [AddComponentMenu("SUF/UI/NodeForwardComponent")]
    public class NodeForwardComponent : MonoBehaviour
    {
        [SerializeField]
        private bool toLocal = true;
        public bool ToLocal
        {
            get { return toLocal; }
            set {
                toLocal = value;
                // Changing ToLocal clears the cache, so the next GetDispatcher resolves the target
                // again.
                isCached = false;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        //

        /// <summary>
        /// returns the receiver dispatcher of the dispatch calls.
        /// This method is enough for 99% cases of using this component.
        /// </summary>
        public Dispatcher GetDispatcher(bool useCached=true)
        {
            // The result is cached after the first resolution. Reparenting is only picked up when
            // useCached is false or after ToLocal is set.
            if (!isCached || !useCached){
                // With ToLocal false, the upward search is skipped and the global
                // GameSystem.Dispatcher is used.
                var forwarder = ToLocal? transform.FindInterfaceComponentUpward<IDispatcherHolder>() : null;
                dispatcher = forwarder!=null? forwarder.Dispatcher : GameSystem.Dispatcher;
                // A null targetNode means the global dispatcher. The holder is assumed to be a
                // Component.
                targetNode = forwarder!=null? (forwarder as Component).transform : null;
                isCached = true;
            }

            return dispatcher;
        }

        /// <summary>
        /// returns a dispatcher host.
        /// usually it's a same to (GetDispatcher() as IDispatcherHolder).
        /// changes the behavior according to the ToLocal flag.
        /// you can get a dispatcher host regardless of the ToLocal flag by calling (GetDispatcher() as IDispatcherHolder).
        /// </summary>
        public Transform GetTargetNode(bool useCached=true)
        {
            // Called only to fill or refresh the cache that sets targetNode.
            GetDispatcher(useCached);
            return targetNode;
        }

        public void PrintLocalNode()
        {
            // Forces a fresh lookup so the printed node matches the current hierarchy.
            GetTargetNode(false);
            if (targetNode == null)
                Debug.Log("No local node found.");
            else
                Debug.Log("Local Node: " + targetNode.GetFullName());
        }

        // fields
        private bool isCached;
        private Dispatcher dispatcher;
        private Transform targetNode;
    }


    //////////////////////////////////////////////////////////////////////////
    //

    public class NodeForwarder
    {
        public NodeForwarder() { }

        // NodeComponent, GUI Component
        // 'GUI Component' type MUST call the Setup() method at Awake().
        public void Setup(Component owner_)
        {
            // Resets the cache so that calling Setup again re-reads the owner's
            // NodeForwardComponent.
            owner = owner_;
            isCached = false;
        }
        public bool IsInitialized { get { return owner != null; } }

        /// <summary>
        /// sends the message.
        /// DoubleTapButton.OnClick() needs this interface.
        /// </summary>
        public bool Dispatch(object receiver, MessageBase msg, object filter)
        {
            return GetDispatcher().Dispatch(receiver, msg, filter);
        }

        /// <summary>
        /// returns a GameObject having the dispatcher.
        /// </summary>
        public Transform GetTargetNode(bool useCached=true)
        {
            // Without a NodeForwardComponent on the owner, this returns null, meaning global
            // dispatch.
            GetDispatcher();
            return forwardCompo!=null? forwardCompo.GetTargetNode(useCached) : null;
        }

        // for internal usage.
        Dispatcher GetDispatcher()
        {
            // Before Setup, this returns the global dispatcher without caching anything, so a
            // later Setup still takes effect.
            if (!IsInitialized){
                Debug.LogError("NodeForwarder.GetDispatcher(): Not setuped. Invoke Setup() before use.");
                return GameSystem.Dispatcher;
            }

            if (!isCached){
                // The component and its dispatcher are copied once. A later ToLocal change or
                // reparent is not seen by this forwarder until Setup runs again.
                forwardCompo = owner.GetComponent<NodeForwardComponent>();
                if (forwardCompo != null)
                    dispatcher = forwardCompo.GetDispatcher(true);
                else
                    dispatcher = GameSystem.Dispatcher;
                isCached = true;
            }
            return dispatcher;
        }

        Component owner;
        bool isCached;
        NodeForwardComponent forwardCompo;
        Dispatcher dispatcher;
    }
}
