// The example that plays Unity's part: it builds what the boot scene holds (one GameObject with
// InitialExecution and LastExecution), points the engine stand-in at 001_MT/Assets and runs frames.
// Usage: Host [frames = 300] [assets folder = 001_MT/Assets found above the working folder]
using Melvezo;
using UnityEngine;

static class Program
{
  static int Main(string[] args)
  {
    var frames = args.Length > 0 ? int.Parse(args[0]) : 300;
    if (args.Length > 1)
      Application.dataPath = args[1];

    // The project's Script Execution Order settings.
    PlayerLoopStandIn.SetExecutionOrder(typeof(InitialExecution), InitialExecution.SCRIPT_EXE_ORDER);
    PlayerLoopStandIn.SetExecutionOrder(typeof(LastExecution), LastExecution.SCRIPT_EXE_ORDER);

    // The boot scene: its objects are built, then woken together when the scene loads.
    var boot = new GameObject("InitialExecution");
    boot.SetActive(false);
    boot.AddComponent<LastExecution>();
    boot.AddComponent<InitialExecution>();
    boot.SetActive(true);

    for (var i = 0; i < frames && !PlayerLoopStandIn.QuitRequested; ++i)
      PlayerLoopStandIn.RunFrame();

    PlayerLoopStandIn.Shutdown();
    return 0;
  }
}
