/*
 * Runs one background thread that owns its own messaging services: a dispatcher, a delayed queue,
 * a message bridge, channels, catalogs, modules and a chore scheduler, all set up in the
 * constructor. Run registers the Cord with GameSystem.CordPack and starts the thread. Main then
 * stores the Cord in a thread-local slot, so the static helpers find it through Current, and loops
 * over the bridge queue, the delayed queue and the per-pass updates until a StopCall is handled.
 * On threads with no Cord, CordExtMethod sends the same helpers to GameSystem's services instead.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Melvezo
{
    public class Cord
    {
        /// <summary>
        /// Posted by Stop and by CordPack.Cleanup. The handler below sets stopCommanded to end
        /// Main's loop, and MessageBridge's own handler stops the current queue drain.
        /// </summary>
        public class StopCall : MessageBase
        {
        }

        public MessageBridgeQueue Queue;

        private const string DATASLOT_NAME = "Cord";
        /// <summary>
        /// One named slot is shared by all Cords, but each thread sees its own value. Main stores
        /// this Cord on its own thread, so Current returns the Cord whose Main runs on the calling
        /// thread, and null on threads that never set the slot.
        /// </summary>
        private static LocalDataStoreSlot slot = Thread.GetNamedDataSlot(DATASLOT_NAME);
        private Thread thread;
        private AutoResetEvent queuedEvent;
        /// <summary>
        /// Set only by the StopCall handler, which runs on this Cord's thread during Bridge.Update
        /// or the delayed-queue drain. Main checks it right after each of the two.
        /// </summary>
        private bool stopCommanded;

        /// <summary>
        /// Used only while Polling is true. A negative value skips the sleep, so passes run back to
        /// back. 0 passes 0 to Thread.Sleep, which yields the rest of the time slice, and 5 pauses
        /// about 5 ms per pass.
        /// </summary>
        public int SleepInterval = -1;
        public Dispatcher Dispatcher = new Dispatcher();
        public DelayedMessageQueue DelayedMessageQueue = new DelayedMessageQueue();
        public MessageBridge Bridge = new MessageBridge();
        public ChannelMaster ChannelMaster = new ChannelMaster();
        public ObjectGroupManager GroupManager = new ObjectGroupManager();
        public TypeCatalog TypeCatalog = new TypeCatalog();
        public PartCatalog PartCatalog = new PartCatalog();
        public ModuleManager ModuleManager = new ModuleManager();
        public ChoreScheduler ChoreScheduler = new ChoreScheduler();
        public ChoreInstructionDepot ChoreInstructionDepot = new ChoreInstructionDepot();

        /// <summary>
        /// Dispatcher is initialized first because Bridge.Initialize fetches it through
        /// GetDispatcher and registers the bridge's handlers on it. The thread is only created here
        /// and started by Run; as a background thread it does not keep the process alive.
        /// </summary>
        protected Cord()
        {
            Dispatcher.Initialize();
            Bridge.Initialize(this);
            Queue = Bridge.Queue;
            ChannelMaster.Initialize();
            GroupManager.Initialize();
            TypeCatalog.Initialize(Dispatcher);
            PartCatalog.Initialize(this);
            ModuleManager.UseProfiler = false;
            ChoreScheduler.Initialize();

            Polling = true;

            thread = new Thread(Main);
            thread.Name = DATASLOT_NAME;
            thread.IsBackground = true;
        }

        /// <summary>
        /// Null on any thread that is not running a Cord's Main; CordExtMethod then routes the
        /// static helpers to GameSystem.
        /// </summary>
        public static Cord Current { get { return Thread.GetData(slot) as Cord; } }
        public int Id { get { return thread.ManagedThreadId; } }
        public string Name { get; private set; }
        public ThreadPriority Priority { get { return thread.Priority; } set { thread.Priority = value; } }
        public bool Polling { get; protected set; }
        public bool IsRunning { get { return thread.IsAlive && !stopCommanded; } }

        public static Dispatcher GetCurrentDispatcher() { return Current.GetDispatcher(); }
        public static DelayedMessageQueue GetCurrentDelayedQueue() { return Current.GetDelayedQueue(); }
        public static MessageBridgeQueue GetCurrentQueue() { return Current.GetQueue(); }
        public static MessageBridge GetCurrentBridge() { return Current.GetBridge(); }
        public static ChannelMaster GetCurrentChannelMaster() { return Current.GetChannelMaster(); }

        /// <summary>
        /// Dispatches synchronously on the calling thread's dispatcher. EnqueueDispatch instead
        /// defers the message to the next Bridge.Update on the same thread.
        /// </summary>
        public static bool Dispatch(MessageBase msg, object filter = null)
        {
            var dispatcher = GetCurrentDispatcher();
            return dispatcher.Dispatch(null, msg, filter);
        }

        public static void DelayedDispatch(float time, MessageBase msg, object filter = null)
        {
            var delayedQueue = GetCurrentDelayedQueue();
            delayedQueue.EnqueueDispatch(time, null, msg, filter);
        }

        public static void EnqueueDispatch(MessageBase msg, object filter = null)
        {
            var queue = GetCurrentQueue();
            queue.EnqueueDispatch(null, null, msg, filter);
        }

        /// <summary>
        /// Posts to another Cord's queue with no link, so that Cord's bridge hands the message
        /// straight to its own dispatcher, on its own thread, at its next Update.
        /// </summary>
        public static void DispatchTo(Cord cord, MessageBase msg, object filter = null)
        {
            var queue = cord.GetQueue();
            queue.EnqueueDispatch(null, null, msg, filter);
        }

        public static void DispatchTo(int cordId, MessageBase msg, object filter = null)
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.QueueTo(): No such Id: " + cordId);
                return;
            }

            DispatchTo(cord, msg, filter);
        }

        public static bool Request<T>(T req, Action<T> replyHandler, object filter = null)
            where T : RequestBase
        {
            var dispatcher = GetCurrentDispatcher();
            return dispatcher.Request(req, replyHandler, filter);
        }

        public static bool Request(RequestBase req, object replyAs, object filter = null)
        {
            var dispatcher = GetCurrentDispatcher();
            return dispatcher.Request(req, replyAs, filter);
        }

        public static void EnqueueRequest(RequestBase req, object replyAs, object filter = null)
        {
            var queue = GetCurrentQueue();
            queue.EnqueueRequest(null, req, replyAs, filter);
        }

        /// <summary>
        /// The reply handler is registered on the caller's dispatcher for the reply kind, tied to
        /// this request, before the request is posted, so it is in place when the reply is handled.
        /// replyAs stays null because the handler takes its place.
        /// </summary>
        public static void RequestTo<T>(Cord cord, T req, Action<T> replyHandler, object filter = null)
            where T : RequestBase
        {
            if (replyHandler != null)
            {
                var dispatcher = GetCurrentDispatcher();
                dispatcher.RegisterHandler(replyHandler, req, HandlerPriority.Default, DispatchKind.Reply, true);
            }

            var queue = cord.Queue;
            queue.EnqueueRequest(null, req, replyAs:null, filter:filter);
        }

        public static void RequestTo<T>(int cordId, T req, Action<T> replyHandler, object filter = null)
            where T : RequestBase
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.RequestTo(): No such Id: " + cordId);
                return;
            }

            RequestTo(cord, req, replyHandler, filter);
        }

        public static void RequestTo(Cord cord, RequestBase req, object replyAs, object filter = null)
        {
            var queue = cord.Queue;
            queue.EnqueueRequest(null, req, replyAs, filter);
        }

        public static void RequestTo(int cordId, RequestBase req, object replyAs, object filter = null)
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.RequestTo(): No such Id: " + cordId);
                return;
            }

            RequestTo(cord, req, replyAs, filter);
        }

        public static bool Reply(RequestBase req)
        {
            var dispatcher = GetCurrentDispatcher();
            return dispatcher.Reply(req);
        }

        public static void EnqueueReply(RequestBase req)
        {
            var queue = GetCurrentQueue();
            queue.EnqueueReply(null, req);
        }

        public static void ReplyTo(Cord cord, RequestBase req)
        {
            var queue = cord.Queue;
            queue.EnqueueReply(null, req);
        }

        public static void ReplyTo(int cordId, RequestBase req)
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.ReplyTo(): No such Id: " + cordId);
                return;
            }

            ReplyTo(cord, req);
        }

        /// <summary>
        /// Name is set before registering because CordPack also indexes Cords by name. A duplicate
        /// name makes Register fail, and the thread is then not started.
        /// </summary>
        public bool Run(string name = null)
        {
            if (IsRunning)
            {
                Debug.LogError("Cord.Run(): Already Running: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            Name = name;
            if (!GameSystem.CordPack.Register(this))
            {
                return false;
            }

            thread.Start();
            return true;
        }

        /// <summary>
        /// Returns at once; the Cord stops later, when its thread dispatches this StopCall. Entries
        /// queued ahead of it are still dispatched, and the bridge ends the drain right after it.
        /// </summary>
        public bool Stop()
        {
            if (!IsRunning)
            {
                Debug.LogError("Cord.Stop(): It is already stopping: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            Queue.EnqueueDispatch(null, null, new StopCall());
            return true;
        }

        /// <summary>
        /// Main has no handling for the abort, so its teardown never runs. Cleanup with abort true
        /// and the unregistration are done here on the calling thread instead.
        /// </summary>
        public bool Abort()
        {
            if (!IsRunning)
            {
                Debug.LogError("CordPack.Stop(): It is already stopping: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            thread.Abort();
            Cleanup(abort:true);
            GameSystem.CordPack.Unregister(this);
            return true;
        }

        // object should have message-handler methods with [Handler] attribute
        public void RegisterObject(object obj, object overrideFilter = null)
        {
            TypeCatalog.Inject(obj);
            PartCatalog.Inject(obj);
            Dispatcher.RegisterMethods(obj, overrideFilter, false);
        }

        public void UnregisterObject(object obj, object overrideFilter = null)
        {
            Dispatcher.UnregisterMethods(obj, overrideFilter, false);
            PartCatalog.Uninject(obj);
            TypeCatalog.Uninject(obj);
        }

        public void RegisterModule(IModule module, ModulePriority priority = ModulePriority.Default)
        {
            RegisterModule(module, (int)priority);
        }

        /// <summary>
        /// The module is registered as a type, injected and given its handlers before
        /// ModuleManager.Add. UnregisterModule undoes these steps in reverse, and only if
        /// ModuleManager actually held the module.
        /// </summary>
        public void RegisterModule(IModule module, int priority)
        {
            TypeCatalog.Register(module, null);
            TypeCatalog.Inject(module);
            Dispatcher.RegisterMethods(module, null);
            ModuleManager.Add(module, priority);
        }

        public bool UnregisterModule(IModule module)
        {
            if (!ModuleManager.Remove(module))
            {
                return false;
            }

            Dispatcher.UnregisterMethods(module, null);
            TypeCatalog.Uninject(module);
            TypeCatalog.Unregister(module, null);
            return true;
        }

        public bool UnregisterModule<T>()
            where T : class, IModule
        {
            var module = FindModule<T>();
            if (module == null)
            {
                return false;
            }

            return UnregisterModule(module);
        }

        public TModule FindModule<TModule>()
            where TModule : class, IModule
        {
            return ModuleManager.Find<TModule>();
        }

        /// <summary>
        /// OnInitialize runs on the Cord thread after the system modules are installed and before
        /// this Cord's own handlers are registered. OnCleanup is the first step of Cleanup.
        /// </summary>
        protected virtual void OnInitialize() {}
        protected virtual void OnCleanup() { }

        //
        // Message handlers...
        //

        protected virtual void Update() {}

        [Handler]
        void Handler(StopCall msg)
        {
            stopCommanded = true;
        }

        /// <summary>
        /// AllocateTls comes first so Cord.Current already returns this Cord while the system
        /// modules register; CordManageModule reads Current in OnRegistered. This Cord's own
        /// StopCall handler is registered last, after OnInitialize.
        /// </summary>
        void Main()
        {
            AllocateTls();
            InstallSystemModules();
            OnInitialize();
            Dispatcher.RegisterMethods(this, null);

            for (;;)
            {
                // Drains the inbound queue. A StopCall among the entries sets stopCommanded during
                // this call.
                Bridge.Update();

                if (stopCommanded)
                {
                    break;
                }

                var dispatcher = this.GetDispatcher();
                DelayedMessageQueue.DispatchAll(dispatcher);

                // A StopCall sent through DelayedDispatch ends the loop here, before the per-pass
                // updates.
                if (stopCommanded)
                {
                    break;
                }

                ChannelMaster.Update();
                ModuleManager.Update();
                ChoreScheduler.Service();
                Update();

                if (Polling)
                {
                    if (0 <= SleepInterval)
                    {
                        Thread.Sleep(SleepInterval);
                    }
                }
                else
                {
                    WaitMessage();
                }
            }
            // Unregistered first, so lookups by id or name fail while teardown runs. DispatchTo by
            // id then logs an error instead of queueing to a stopping Cord.
            GameSystem.CordPack.Unregister(this);

            UnregisterAllModules();
            Dispatcher.UnregisterMethods(this, null);
            Cleanup(abort: false);
            ReleaseTls();
        }

        void InstallSystemModules()
        {
            RegisterModule(new CordManageModule(), ModulePriority.Default);
            RegisterModule(new DPCModule(), ModulePriority.Default);
        }

        /// <summary>
        /// The event is created on the first wait and handed to the queue. It starts signaled, so
        /// the first wait returns at once and the loop gets a pass for entries that arrived before
        /// the event was installed.
        /// </summary>
        void WaitMessage()
        {
            if (queuedEvent == null)
            {
                queuedEvent = new AutoResetEvent(initialState: true);
                Queue.SetQueueEvent(queuedEvent);
            }

            Queue.WaitQueueEvent();
        }

        void AllocateTls()
        {
            Thread.SetData(Cord.slot, this);
        }

        void ReleaseTls()
        {
            Thread.SetData(Cord.slot, null);
        }

        /// <summary>
        /// Detaches the event from the queue before closing it. A later WaitMessage then creates a
        /// fresh event.
        /// </summary>
        void ReleaseQueuedEvent()
        {
            if (queuedEvent != null)
            {
                Queue.SetQueueEvent(null);
                queuedEvent.Close();
                queuedEvent = null;
            }
        }

        /// <summary>
        /// Walks backward because each UnregisterModule call removes its module from ModuleManager,
        /// so indices below the current one stay valid.
        /// </summary>
        void UnregisterAllModules()
        {
            for (var i = ModuleManager.Modules.Count - 1; 0 <= i; i--)
            {
                UnregisterModule(ModuleManager.Modules[i].Module);
            }
        }

        /// <summary>
        /// Runs OnCleanup first, then the services roughly in reverse of the constructor. The
        /// Dispatcher comes last since the bridge and other parts registered on it, and the wait
        /// event is released at the very end.
        /// </summary>
        void Cleanup(bool abort = false)
        {
            OnCleanup();

            ChoreScheduler.Cleanup();
            ModuleManager.Cleanup(abort);
            PartCatalog.Cleanup();
            TypeCatalog.Cleanup();
            GroupManager.Cleanup();
            ChannelMaster.Cleanup();
            Bridge.Cleanup();
            DelayedMessageQueue.Clear();
            Dispatcher.Cleanup();

            ReleaseQueuedEvent();
        }
    }

    /// <summary>
    /// Null-tolerant accessors. For a null Cord, which is what Current returns off Cord threads,
    /// each one returns the matching GameSystem service instead.
    /// </summary>
    public static class CordExtMethod
    {
        public static Dispatcher GetDispatcher(this Cord cord)
        {
            return cord != null ? cord.Dispatcher : GameSystem.Dispatcher;
        }

        public static DelayedMessageQueue GetDelayedQueue(this Cord cord)
        {
            return cord != null ? cord.DelayedMessageQueue : GameSystem.DelayedMessageQueue;
        }

        public static MessageBridgeQueue GetQueue(this Cord cord)
        {
            return cord != null ? cord.Queue : GameSystem.Queue;
        }

        public static MessageBridge GetBridge(this Cord cord)
        {
            return cord != null ? cord.Bridge : GameSystem.Bridge;
        }

        public static ChoreScheduler GetChoreScheduler(this Cord cord)
        {
            return cord != null ? cord.ChoreScheduler : GameSystem.ChoreScheduler;
        }

        public static ChoreInstructionDepot GetChoreInstuctionDepot(this Cord cord)
        {
            return cord != null ? cord.ChoreInstructionDepot : GameSystem.ChoreInstructionDepot;
        }

        public static ModuleManager GetModuleManager(this Cord cord)
        {
            return cord != null ? cord.ModuleManager : GameSystem.ModuleManager;
        }

        public static ChannelMaster GetChannelMaster(this Cord cord)
        {
            return cord != null ? cord.ChannelMaster : GameSystem.ChannelMaster;
        }
    }
}
