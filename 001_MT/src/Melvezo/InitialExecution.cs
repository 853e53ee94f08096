/*
 * Drives the framework's boot and per-frame loop from a component that must share its GameObject
 * with LastExecution. On Awake it creates a bootstrap class by name, then runs system,
 * environment, assembly catalog, serializer and watcher setup. Next it calls FirstAwake on scene
 * objects by priority, sets up modules and dispatches Awaked. Each stage relies on earlier ones;
 * for example, the serializer reads types that the catalog parse found. Unity callbacks are
 * forwarded to GameSystem as calls or messages, and quitting tears down modules, entities and the
 * system in that order.
 */
using System;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;

namespace Melvezo
{
  [AddComponentMenu(ProductName.FRAMEWORK + "/InitialExecution")]
  [RequireComponent(typeof(LastExecution))]
  public class InitialExecution : MonoBehaviour
  {
    public const int SCRIPT_EXE_ORDER = -1000;
    /// <summary>
    /// Set at the start of Awake, even if boot then fails, and cleared only at the end of
    /// OnApplicationQuit.
    /// </summary>
    public static bool IsWorking = false;

    public bool ShowBootTime = true;
    /// <summary>
    /// When left empty, the product name without spaces plus "Bootstrap" is used, so "My Game"
    /// becomes "MyGameBootstrap".
    /// </summary>
    public string BootstrapName;

    float awakingTime;
    IBootstrap bootstrap;



    [UsedImplicitly]
    public static void AddDefaultAssemblyEntry(AssemblyCatalog catalog)
    {
      catalog.Add<IModule>();
      catalog.Add<EntityBase>();
      catalog.AddAttribute<DevVariableGroupAttribute>();
      catalog.AddAttribute<RegisterOnLoadAttribute>();
      catalog.Add<ITagSerializeRoutine>();
      catalog.Add<ITagProtocol>();
    }



    void Awake()
    {
      PrintDebugMode();

      IsWorking = true;
      awakingTime = TimeEx.RealtimeSinceStartup;

      // An early return here leaves the framework uninitialized and Awaked is never dispatched,
      // although IsWorking stays true.
      if (InitializeExecution() == false)
        return;

      if (InitializeBootstrap() == false)
        return;

      InitializeSystem();
      InitializeEnvironment();
      InitializeAssemblyCatalog();
      InitializeMessageSerializer();
      InitializeWatcher();
      InitializeFirstAwake();
      InitializeModule();

      GameSystem.Dispatch(new Execution.Awaked());

      PrintBootTime();
    }



    void Start()
    {
      GameSystem.Dispatch(new Execution.Started());
    }



    void FixedUpdate()
    {
      GameSystem.BeginFixedUpdate();
    }



    void Update()
    {
      GameSystem.Update();
    }



    void OnApplicationPause(bool pause)
    {
      GameSystem.Dispatch(new Execution.Paused() { Pause = pause });
    }



    void OnApplicationFocus(bool focus)
    {
      GameSystem.Dispatch(new Execution.Focused() { Focus = focus });
    }



    void OnApplicationQuit()
    {
      GameSystem.Dispatch(new Execution.Quitting());

      // The bootstrap is null when boot failed before it was created, in which case EndHook is
      // skipped but the cleanup below still runs.
      if (bootstrap != null)
        bootstrap.EndHook();
	
      GameSystem.UnregisterAllModules();

      EntitySystem.Cleanup(true);
      GameSystem.Cleanup();

      IsWorking = false;
    }



    static void PrintDebugMode()
    {
      // Logs nothing unless a mode flag is set; otherwise it lists each defined symbol, separated
      // by ", ".
      if (FrameworkOption.DebugMode == false && FrameworkOption.PoolingOffMode == false)
        return;

      var buf = new StringBuilder();
      if (FrameworkOption.DebugMode)
        buf.AppendWithSeprator(", ", ENV.DEBUG);

      if (FrameworkOption.PoolingOffMode)
        buf.AppendWithSeprator(", ", ENV.POOLING_OFF);

      buf.Append(" defined.");

      Debug.Log(buf);
    }



    bool InitializeExecution()
    {
      var lastExecution = GetComponent<LastExecution>();
      if (lastExecution == null) {
        Debug.LogError("InitialExecution.InitializeExecution(): There is No LastExecution");
        return false;
      }

      return true;
    }



    bool InitializeBootstrap()
    {
      var bootstrapName = BootstrapName;

      // 별도의 지정이 없으면 product 명을 가지고 작성한다.
      if (bootstrapName.IsNullOrEmpty()) {
        var productName = Application.productName.Replace(" ", string.Empty);
        bootstrapName = productName + "Bootstrap";
      }

      var type = UnityAssembly.Script.GetType(bootstrapName);
      if (type == null) {
        if (BootstrapName.IsNullOrEmpty())
          Debug.LogError("InitialExecution.InitializeBootstrap(): Can't find default bootstrap: " + bootstrapName);
        else
          Debug.LogError("InitialExecution.InitializeBootstrap(): No such Bootstrap class: " + bootstrapName);
        return false;
      }

      // Activator.CreateInstance needs a public parameterless constructor. The "as" cast yields
      // null for a type that does not implement IBootstrap, which is reported below.
      bootstrap = Activator.CreateInstance(type) as IBootstrap;
      if (bootstrap == null) {
        Debug.LogError("InitialExecution.InitializeBootstrap(): Failed to create: " + type.Name);
        return false;
      }

      bootstrap.BeginHook();
      return true;
    }



    void InitializeSystem()
    {
      bootstrap.InitializeSystem();
      // Assigned after the bootstrap's system setup, so that setup cannot yet rely on GameSystem
      // running coroutines.
      GameSystem.CoroutineProcessor = this;
    }



    void InitializeEnvironment()
    {
      bootstrap.InitializeEnvironment();
    }



    void InitializeAssemblyCatalog()
    {
      bootstrap.InitializeAssemblyCatalog(GameSystem.AssemblyCatalog);
      // Default entries are added after the bootstrap's own, and then a single parse scans the
      // script assembly. Anything registered with the catalog after this step is not searched.
      AddDefaultAssemblyEntry(GameSystem.AssemblyCatalog);

      // 실제 검색 및 파싱
      GameSystem.AssemblyCatalog.Parse(UnityAssembly.Script);
    }



    void InitializeMessageSerializer()
    {
      bootstrap.InitializeSerializer(GameSystem.MessageSerializer);
    }



    void InitializeWatcher()
    {
      bootstrap.InitializeWatcher();
    }



    void InitializeFirstAwake()
    {
      // 우선 모든 인스턴스를 찾는다.
      var monoBehaviours = FindObjectsOfType(typeof(MonoBehaviour));
      var firstAwakes = monoBehaviours.OfType<IFirstAwake>().ToList();
      // Sorts in ascending priority, so -10 runs before 0 and 0 before 5. List.Sort is not stable,
      // so objects with equal priorities have no guaranteed order.
      firstAwakes.Sort((a, b)=> { return a.FirstAwakePriority - b.FirstAwakePriority; });
      for (var i = 0; i < firstAwakes.Count; ++i)
        firstAwakes[i].FirstAwake();
    }



    void InitializeModule()
    {
      bootstrap.InitializeModule();
    }



    void PrintBootTime()
    {
      if (ShowBootTime == false)
        return;

      // awakingTime is taken at the start of Awake, so this covers only the boot sequence.
      var elapsedTime = TimeEx.RealtimeSinceStartup - awakingTime;

      if (Application.isEditor) {
        // In the editor, the time since play mode started is also reported, alongside the
        // boot-only time.
        var elapsedTimeInEditor = (DateTime.Now - EditorOnlyVariables.PlaymodeStartedTime).TotalSeconds;
        Debug.LogFormat("InitialExecution.Awake(): {0}, {1:F3} / {2:F3}s Elapsed",
                        UnityPlatform.Backend, elapsedTimeInEditor, elapsedTime);
      } else {
        Debug.LogFormat("InitialExecution.Awake(): {0}, {1:F3}s Elapsed", UnityPlatform.Backend, elapsedTime);
      }
    }
  }
}
