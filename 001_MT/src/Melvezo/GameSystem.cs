/*
 * A static facade that holds one shared instance of each runtime service: dispatcher, queues,
 * catalogs, module manager, scheduler and others. Initialize starts those services in dependency
 * order and installs the built-in system module. Only then does it mark the system initialized,
 * run InitHook and broadcast Initialized. Cleanup broadcasts first, unregisters every module while
 * the services still work, then tears the services down roughly in reverse and clears the flag.
 * Modules pass through the type catalog, injectors, dispatcher, command manager and module
 * manager, and are removed in mirrored order. The per-frame methods pump queues and modules in a
 * fixed sequence.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using JetBrains.Annotations;

namespace Melvezo {

//----------------------------------------------------------------------------
// class GameSystem
//
//  - Every important support systems can be accessed through this class.
//----------------------------------------------------------------------------

public class GameSystem {
    /// <summary>
    /// Dispatched at the very end of Initialize, after IsInitialized is true and InitHook has run,
    /// so handlers see a fully started system including the system module.
    /// </summary>
    public class Initialized : MessageBase {}
    /// <summary>
    /// Dispatched first in Cleanup, before CleanHook and before any module is unregistered, so
    /// module handlers are still registered to receive it.
    /// </summary>
    public class CleaningUp : MessageBase {}
    public class PostInjected : MessageBase {
        public Type Type;
        public object Name;
        public object Instance;
        public string VariableName;
    }

    // Access Points
    public static ConfigVariables Config             = new ConfigVariables();
    public static Pool Pool                          = new Pool();
    public static SyncPool SyncPool                  = new SyncPool();
    public static IdKeyGenerator KeyGen              = new IdKeyGenerator(0);
    public static SharedExecution SharedExecution    = new SharedExecution();
    public static CordPack CordPack                  = new CordPack();
    public static Dispatcher Dispatcher              = new Dispatcher();
    public static DispatcherThreadPool DispatcherThreadPool
                                                     = new DispatcherThreadPool();
    public static DelayedMessageQueue DelayedMessageQueue
                                                     = new DelayedMessageQueue();
    /// <summary>
    /// Has no initializer. Initialize assigns it from Bridge.Queue after Bridge.Initialize, so the
    /// Enqueue methods below need Initialize to have run.
    /// </summary>
    public static MessageBridgeQueue Queue;
    public static MessageBridge Bridge               = new MessageBridge();
    public static MessageSerializer MessageSerializer= new MessageSerializer();
    public static PacketPool PacketPool              = new PacketPool(0);
    public static ChannelMaster ChannelMaster        = new ChannelMaster();
    public static AssemblyCatalog AssemblyCatalog    = new AssemblyCatalog();
    public static ObjectGroupManager GroupManager    = new ObjectGroupManager();
    public static TypeCatalog TypeCatalog            = new TypeCatalog();
    public static PartCatalog PartCatalog            = new PartCatalog();
    public static ModuleManager ModuleManager        = new ModuleManager();
    public static ChoreScheduler ChoreScheduler      = new ChoreScheduler();
    public static ChoreInstructionDepot ChoreInstructionDepot
                                                     = new ChoreInstructionDepot();
    public static RuntimeAssembly RuntimeAssembly    = new RuntimeAssembly();
    /// <summary>
    /// Read from Backbone.Logger once, when GameSystem's static fields are initialized, which is
    /// before Backbone.Initialize is called; Initialize never reassigns it.
    /// </summary>
    public static Logger Logger                      = Backbone.Logger;
    /// <summary>
    /// Never assigned in this class; Cleanup sets it back to null.
    /// </summary>
    public static MonoBehaviour CoroutineProcessor;
    public static Watcher Watcher                    = new Watcher();
    public static DevCommandManager CommandManager   = new DevCommandManager();
    public static LateDestroyer LateDestroyer        = new LateDestroyer();

    /// <summary>
    /// Optional callbacks. InitHook runs after startup is complete; CleanHook runs after CleaningUp
    /// is dispatched but before modules are removed.
    /// </summary>
    public static Action InitHook;
    public static Action CleanHook;

    //------------------------------------------------------------------------
    // Initialized
    //  - if GameSystem is initialized
    //------------------------------------------------------------------------
    public static bool IsInitialized {
        // Only Initialize sets this to true and only Cleanup sets it back to false.
        get; private set;
    }

    //------------------------------------------------------------------------
    // Initialize
    // Cleanup
    //  - Usually call this on the first of your app.
    //  - You also call the cleanup when the game closes.
    //------------------------------------------------------------------------
    public static bool Initialize() {
        // A repeated call returns false and leaves every service untouched.
        if (IsInitialized) {
            return false;
        }

        // Order matters: Backbone comes first and is cleaned up last. Dispatcher must be
        // initialized before TypeCatalog receives it.
        Backbone.Initialize();
        DispatcherRegistry.Initialize();
        SharedExecution.Initialize();
        CordPack.Initialize();
        Dispatcher.Initialize();
        DispatcherThreadPool.Initialize();
        Bridge.Initialize(null);
        // Read only after Bridge.Initialize, because the bridge supplies the queue.
        Queue = Bridge.Queue;
        MessageSerializer.Initialize();
        ChannelMaster.Initialize();
        GroupManager.Initialize();
        TypeCatalog.Initialize(Dispatcher);
        PartCatalog.Initialize(null);
        // Set before any module is registered, so Update's profiling checks see the final value.
        ModuleManager.UseProfiler = DecideProfilerUsage();

        ChoreScheduler.Initialize();
        InitializeLogOutput();
        Watcher.Initialize();
        CommandManager.Initialize();
        LateDestroyer.Initialize();

        // Runs before IsInitialized becomes true, so the system module exists before InitHook or
        // any Initialized handler runs.
        InstallSystemModules();

        IsInitialized = true;

        // Inform through InitHook
        InvokeInitHook();

        new Initialized().Dispatch(null);
        return true;
    }

    /// <summary>
    /// Calling this when not initialized, including a second time, does nothing.
    /// </summary>
    public static void Cleanup() {
        if (!IsInitialized) {
            return;
        }

        new CleaningUp().Dispatch(null);

        // Inform through CleanHook
        InvokeCleanHook();

        // Cleanup modules
        UnregisterAllModules(includeSystemModule: true);
        // The modules were removed just above while Dispatcher, CommandManager and the catalogs
        // were still live, because UnregisterModule calls into each of them.
        MaterialEx.Cleanup();
        PrefabPool.Cleanup();
        LateDestroyer.Cleanup();
        CommandManager.Cleanup();
        Watcher.Cleanup();
        CleanupLogOutput();
        RuntimeAssembly.Cleanup();
        ChoreScheduler.Cleanup();

        CoroutineProcessor = null;

        ModuleManager.Cleanup(false);
        PartCatalog.Cleanup();
        TypeCatalog.Cleanup();
        GroupManager.Cleanup();
        AssemblyCatalog.Clear();
        ChannelMaster.Cleanup();
        PacketPool.Clear();
        MessageSerializer.Cleanup();
        Bridge.Cleanup();
        DelayedMessageQueue.Clear();
        DispatcherThreadPool.Cleanup(Application.isEditor? 100: 0);
        Dispatcher.Cleanup();
        CordPack.Cleanup(100, false);
        SharedExecution.Cleanup(0.2f);
        DispatcherRegistry.Cleanup();
        SyncPool.Clear();
        Pool.Clear();
        Config.Clear();
        // Backbone is torn down last, mirroring its place as the first service started.
        Backbone.Cleanup();

        // Cleared last so a later Initialize call can start everything again.
        IsInitialized = false;
    }


    /// <summary>
    /// Treats a missing or unset key as false.
    /// </summary>
    public static bool IsConfigOn(string key) {
        return Config.GetBool(key, false);
    }

    public static bool IsConfigOn(string key, bool defaultValue) {
        return Config.GetBool(key, defaultValue);
    }

    /// <summary>
    /// Uses C# string ==, which is ordinal and case-sensitive.
    /// </summary>
    public static bool IsConfigCase(string key, string value) {
        return Config[key] == value;
    }


    /// <summary>
    /// Injects before registering handlers, so fields are filled when dispatch reaches the object.
    /// Unlike RegisterModule, it adds nothing to the type catalog, command manager or module
    /// manager.
    /// </summary>
    public static void RegisterObject(object obj, object overrideFilter=null) {
        Inject(obj);
        Dispatcher.RegisterMethods(obj, overrideFilter, false);
    }

    /// <summary>
    /// After Cleanup this only logs a warning, because the dispatcher and catalogs are already
    /// cleared. Otherwise it undoes RegisterObject in reverse order.
    /// </summary>
    public static void UnregisterObject(object obj, object overrideFilter=null) {
        if (!IsInitialized) {
            UnityEngine.Debug.LogWarning("GameSystem.UnregisterObject(): Object unregistering happens after GameSystem cleaned up");
            return;
        }
        // Compiled in only when SUF_DEBUG is defined. It throws if a module is passed, since
        // modules must use UnregisterModule.
        DebugCheckObjectValidity(obj);
        Dispatcher.UnregisterMethods(obj, overrideFilter, false);
        Uninject(obj);
    }

    /// <summary>
    /// Fills the object through the type catalog, then the asset injector, then the part catalog;
    /// Uninject walks the same three in reverse.
    /// </summary>
    public static void Inject(object obj) {
        TypeCatalog.Inject(obj);
        AssetInjector.Inject(obj);
        PartCatalog.Inject(obj);
    }

    public static void Uninject(object obj) {
        PartCatalog.Uninject(obj);
        AssetInjector.Uninject(obj);
        TypeCatalog.Uninject(obj);
    }

    public static void RegisterModule(IModule module, ModulePriority priority=ModulePriority.Default) {
        RegisterModule(module, (int)priority);
    }

    /// <summary>
    /// The module is registered in TypeCatalog before Inject runs, then its handlers and dev
    /// commands are hooked up. ModuleManager.Add comes last, so the module takes part in updates
    /// only once fully wired.
    /// </summary>
    public static void RegisterModule(IModule module, int priority) {
        TypeCatalog.Register(module, null);
        Inject(module);
        Dispatcher.RegisterMethods(module, null, false);
        CommandManager.RegisterMethods(module);
        ModuleManager.Add(module, priority);
    }

    /// <summary>
    /// ModuleManager.Remove acts as the gate: if the module was not held there, nothing else is
    /// touched and false is returned. Otherwise the steps of RegisterModule are undone in reverse.
    /// </summary>
    public static bool UnregisterModule(IModule module) {
        if (!ModuleManager.Remove(module)) {
            return false;
        }

        CommandManager.UnregisterMethods(module);
        Dispatcher.UnregisterMethods(module, null, false);
        Uninject(module);
        TypeCatalog.Unregister(module, null);
        return true;
    }

    /// <summary>
    /// Returns false when ModuleManager finds no module of type T.
    /// </summary>
    public static bool UnregisterModule<T>() where T: class, IModule {
        T module = FindModule<T>();
        if (module == null) {
            return false;
        }
        return UnregisterModule(module);
    }

    public static void UnregisterAllModules() {
        UnregisterAllModules(false);
    }

    public static TModule FindModule<TModule>()
        where TModule: class, IModule
    {
        return ModuleManager.Find<TModule>();
    }

    public static IModule FindModule(string moduleTypeName) {
        return ModuleManager.Find(moduleTypeName);
    }

    /// <summary>
    /// Domains are reached through their wrapper module, DomainModule&lt;TDomain&gt;. Null means
    /// that wrapper is not registered.
    /// </summary>
    public static TDomain FindDomain<TDomain>() where TDomain: Domain {
        DomainModule<TDomain> module = ModuleManager.Find<DomainModule<TDomain>>();
        if (module == null) {
            return null;
        }
        return module.Domain;
    }

    /// <summary>
    /// Returns the existing instance if one is found. Otherwise it constructs one with the
    /// parameterless constructor and registers it at the default priority.
    /// </summary>
    public static TModule RequireModule<TModule>() where TModule: class, IModule, new() {
        TModule module = ModuleManager.Find<TModule>();
        if (module == null) {
            module = new TModule();
            RegisterModule(module);
        }
        return module;
    }

    public static IModule DynamicRegisterModule(string name, ModulePriority priority=ModulePriority.Default) {
        return DynamicRegisterModule<IModule>(name, priority);
    }

    /// <summary>
    /// In the editor, the name is first tried in RuntimeAssembly's catalog. If that is not the
    /// editor, or nothing was created, AssemblyCatalog is tried next.
    /// </summary>
    public static T DynamicRegisterModule<T>(string name, ModulePriority priority=ModulePriority.Default)
        where T: class, IModule
    {
        // If this is editor-only, use Reflection which supports non-built-in assemblies.
        T result = null;
        if (Application.isEditor) {
            result = RuntimeAssembly.Catalog.Create<T>(name);
        }

        // If not, or we didn't find the type from the RuntimeAssembly, then
        // use the biult-in assembly.
        if (result == null) {
            result = AssemblyCatalog.Create<T>(name);
        }

        // If neither catalog creates the type, an error is logged and null returned without
        // registering anything.
        if (result == null) {
            UnityEngine.Debug.LogError("GameSystem.DynamicRegisterModule(): Can't find the module: " + typeof(T).Name + " / " + name);
            return null;
        }

        RegisterModule(result, (int)priority);
        return result;
    }

    /// <summary>
    /// Returns true whenever a module with that type name was found, whatever UnregisterModule then
    /// returns.
    /// </summary>
    public static bool DynamicUnregisterModule(string moduleTypeName) {
        IModule module = ModuleManager.Find(moduleTypeName);
        if (module == null) {
            UnityEngine.Debug.LogError("GameSystem.DynamicUnregisterModule(): Can't find the module: " + moduleTypeName);
            return false;
        }
        UnregisterModule(module);
        return true;
    }


    /// <summary>
    /// Passes a null receiver; DispatchTo and QueryTo pass the given receiver to the same
    /// Dispatcher calls.
    /// </summary>
    public static bool Dispatch(MessageBase msg, object filter=null) {
        return Dispatcher.Dispatch(null, msg, filter);
    }

    public static bool DispatchTo(object receiver, MessageBase msg, object filter=null) {
        return Dispatcher.Dispatch(receiver, msg, filter);
    }

    public static bool Query(QueryBase query, object filter=null) {
        return Dispatcher.Query(null, query, filter);
    }

    public static bool QueryTo(object receiver, QueryBase query, object filter=null) {
        return Dispatcher.Query(receiver, query, filter);
    }

    public static bool Request<T>(T req, Action<T> replyHandler, object filter=null) where T: RequestBase {
        return Dispatcher.Request(req, replyHandler, filter);
    }

    public static bool Request(RequestBase req, object replyAs, object filter=null) {
        return Dispatcher.Request(req, replyAs, filter);
    }

    public static bool Reply(RequestBase req) {
        return Dispatcher.Reply(req);
    }


    /// <summary>
    /// Each delayed method takes either a float delay or an absolute DateTime and enqueues into
    /// DelayedMessageQueue with a null receiver. Update hands due entries to Dispatcher through
    /// DispatchAll.
    /// </summary>
    public static void DelayedDispatch(float delay, MessageBase msg, object filter=null) {
        DelayedMessageQueue.EnqueueDispatch(delay, null, msg, filter);
    }

    public static void DelayedRequest<T>(float delay, T req, Action<T> replyHandler, object filter=null) where T: RequestBase {
        DelayedMessageQueue.EnqueueRequestWithHandler(delay, null, req, replyHandler, filter);
    }

    public static void DelayedRequest(float delay, RequestBase req, object replyAs, object filter=null) {
        DelayedMessageQueue.EnqueueRequest(delay, null, req, replyAs, filter);
    }

    public static void DelayedReply(float delay, RequestBase req) {
        DelayedMessageQueue.EnqueueReply(delay, req);
    }

    public static void DelayedDispatch(DateTime targetTime, MessageBase msg, object filter=null) {
        DelayedMessageQueue.EnqueueDispatch(targetTime, null, msg, filter);
    }

    public static void DelayedRequest<T>(DateTime targetTime, T req, Action<T> replyHandler, object filter=null) where T: RequestBase {
        DelayedMessageQueue.EnqueueRequestWithHandler(targetTime, null, req, replyHandler, filter);
    }

    public static void DelayedRequest(DateTime targetTime, RequestBase req, object replyAs, object filter=null) {
        DelayedMessageQueue.EnqueueRequest(targetTime, null, req, replyAs, filter);
    }

    public static void DelayedReply(DateTime targetTime, RequestBase req) {
        DelayedMessageQueue.EnqueueReply(targetTime, req);
    }


    /// <summary>
    /// Goes through Bridge's queue, which Update drains via Bridge.Update.
    /// </summary>
    public static void EnqueueDispatch(MessageBase msg, object filter=null) {
        Queue.EnqueueDispatch(null, null, msg, filter);
    }

    public static void EnqueueRequest(RequestBase req, object replyAs, object filter=null) {
        Queue.EnqueueRequest(null, req, replyAs, filter);
    }

    public static void EnqueueReply(RequestBase reply) {
        Queue.EnqueueReply(null, reply);
    }


    public static void LateDestroy(ILateDestroyed gameObj) {
        LateDestroyer.Register(gameObj);
    }


    /// <summary>
    /// Fixed per-frame order: late-destroyed objects are handled first, then channels, bridge
    /// traffic, due delayed messages and the scheduler's pre-update. Modules update only after
    /// these, so they see messages delivered earlier in the same frame.
    /// </summary>
    public static void Update() {
        LateDestroyer.Update();

        BeginProfile("ChannelMaster.Update()");
        ChannelMaster.Update();
        EndProfile();

        BeginProfile("Bridge.Update()");
        Bridge.Update();
        EndProfile();

        BeginProfile("DelayedMessageQueue.DispatchAll()");
        DelayedMessageQueue.DispatchAll(Dispatcher);
        EndProfile();

        BeginProfile("ChoreScheduler.PreUpdate()");
        ChoreScheduler.PreUpdate();
        EndProfile();

        ModuleManager.Update();
    }

    /// <summary>
    /// This and EndFixedUpdate bracket a fixed step: modules run first, and the chore scheduler's
    /// fixed update runs at the end.
    /// </summary>
    public static void BeginFixedUpdate() {
        ModuleManager.FixedUpdate();
    }

    public static void EndFixedUpdate() {
        ChoreScheduler.FixedUpdate();
    }

    /// <summary>
    /// Module LastUpdate runs before ChoreScheduler.Update within the same call.
    /// </summary>
    public static void LastUpdate() {
        ModuleManager.LastUpdate();
        ChoreScheduler.Update();
    }

    /// <summary>
    /// Watcher updates after every module's LateUpdate.
    /// </summary>
    public static void LateUpdate() {
        ModuleManager.LateUpdate();
        Watcher.Update();
    }

    public static void EndFrame() {
        ChoreScheduler.EndFrame();
    }

    public static void OnDisplaying() {
        ChoreScheduler.OnDisplaying();
    }


    private static void InvokeInitHook() {
        if (InitHook != null) {
            InitHook();
        }
    }

    private static void InvokeCleanHook() {
        if (CleanHook != null) {
            CleanHook();
        }
    }


    private static void InitializeLogOutput() {
        UnityLogOutput.Register();
        // Unity can raise the threaded log event from any thread, so UnityLogCallback may run off
        // the main thread.
        Application.logMessageReceivedThreaded += UnityLogCallback;
    }

    private static void CleanupLogOutput() {
        Application.logMessageReceivedThreaded -= UnityLogCallback;
    }

    /// <summary>
    /// Maps Unity log types to LogKind. Assert and Error both become Error. Warning and Exception
    /// keep their kinds, and any other type, such as Log, becomes Info.
    /// </summary>
    private static void UnityLogCallback(string condition, string stacktrace, LogType type) {
        switch (type) {
        case LogType.Assert:
        case LogType.Error:
            Logger.Log(LogSource.Unity, LogKind.Error, null, condition, stacktrace);
            break;
        case LogType.Warning:
            Logger.Log(LogSource.Unity, LogKind.Warning, null, condition, stacktrace);
            break;
        case LogType.Exception:
            Logger.Log(LogSource.Unity, LogKind.Exception, null, condition, stacktrace);
            break;
        default:
            Logger.Log(LogSource.Unity, LogKind.Info, null, condition, stacktrace);
            break;
        }
    }


    private static void InstallSystemModules() {
        // The one module Initialize installs.
        RegisterModule(new DPCModule());
    }

    private static void UnregisterAllModules(bool includeSystemModule) {
        // Walks backwards because UnregisterModule removes entries from Modules, and going down
        // keeps lower indices valid. Example with [A(system), B, C] and the flag false: i=2
        // removes C, i=1 removes B, i=0 keeps A. The public overload passes false, so system
        // modules survive it, while Cleanup passes true.
        for (int i = ModuleManager.Modules.Count - 1;  0 <= i;  --i) {
            ModuleManager.ModuleInfo info = ModuleManager.Modules[i];
            bool isSystem = info.Module is ISystemModule;
            if (isSystem) {
                if (includeSystemModule) {
                    UnregisterModule(info.Module);
                }
            } else {
                UnregisterModule(info.Module);
            }
        }
    }


    private static void BeginProfile(string name) {
        if (ModuleManager.UseProfiler) {
        }
    }

    private static void EndProfile() {
        if (ModuleManager.UseProfiler) {
        }
    }


    private static bool DecideProfilerUsage() {
        bool useProfiler = true;
        return useProfiler;
    }


    /// <summary>
    /// With Conditional, calls to this method and the evaluation of their arguments are left out
    /// when SUF_DEBUG is not defined.
    /// </summary>
    [Conditional("SUF_DEBUG")]
    private static void DebugCheckObjectValidity(object obj) {
        IModule module = obj as IModule;
        if (module != null) {
            throw new System.Exception("GameSystem.Register/UnregisterObject(): Should not be used with Module: " + obj.GetType().FullName);
        }
    }
}

/// <summary>
/// Marks a field or property with an asset path. MeansImplicitUse tells JetBrains code analysis
/// that the member is assigned implicitly, so it is not reported as never set. Instancing defaults
/// to false.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
public class AssetAttribute: Attribute
{
    public string Path;
    public bool Instancing;

    public AssetAttribute(string path) {
        Path = path;
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
public class AssetInstanceAttribute: AssetAttribute
{
    /// <summary>
    /// The same as AssetAttribute, except that Instancing is set to true.
    /// </summary>
    public AssetInstanceAttribute(string path) : base(path) {
        Instancing = true;
    }
}

} // namespace Melvezo
