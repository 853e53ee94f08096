/*
 * Base startup hooks that InitialExecution creates by name and calls in a fixed order, with
 * EndHook on quit. By default it starts the platform and game system, registers each catalogued
 * ITagSerializeRoutine type with the serializer, and registers dev variable groups.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;

namespace Melvezo
{
  [UsedImplicitly]
  [Preserve]
  public abstract class Bootstrap : IBootstrap
  {
    protected Bootstrap()
    {}



    public virtual void BeginHook()
    {}



    public virtual void EndHook()
    {}



    public virtual void InitializeSystem()
    {
      Platform.Initialize();
      GameSystem.Initialize();
    }



    public virtual void InitializeEnvironment()
    {}



    public virtual void InitializeAssemblyCatalog(AssemblyCatalog catalog)
    {}



    public virtual void InitializeSerializer(MessageSerializer serializer)
    {
      // This relies on the catalog having been parsed already, which InitialExecution does in the
      // step just before the serializer step.
      var tagSerializeRoutines = GameSystem.AssemblyCatalog.Find<ITagSerializeRoutine>();
      foreach (var type in tagSerializeRoutines)
        serializer.Parse(type);
    }



    public virtual void InitializeWatcher()
    {
      GameSystem.Watcher.RegisterDevVariableGroups();
    }



    public virtual void InitializeModule()
    {}
  }
}
