using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
	public class RuntimeAssembly
	{
		// #. member fields
		public DllBuilderSetting Setting = new DllBuilderSetting();
		public AssemblyCatalog Catalog = new AssemblyCatalog();
		public DateTime MinInputModTime;
		
		// changedSources: Use to trace which sources are changed between reloading cancellation
		private List<string> changedSources = new List<string>();
		
		// #. properties
		public bool IsInitialized { get; private set; } = false;
		public Assembly Dll { get; private set; } = null;

		// #. constructor
		public RuntimeAssembly() {}
		
		// #. external methods
		public bool Initialize(DllBuilderSetting setting)
		{
			// A second Initialize returns true without building again.
			if (IsInitialized)
				return true;
			
			PrepareCatalog();
			PrepareBuilder(setting);

			// If build result was ok but it takes no new dll, use previous one.
			if( !Build(false) )
				return false;

			// The catalog is parsed only when Load gives a different assembly, so an unchanged
			// load keeps the existing type lists.
			Assembly loadedDll = Load();
			// New dll was loaded
			if(Dll != loadedDll) {
				Dll = loadedDll;
				Catalog.Parse(loadedDll);
			}
			
			InitializeSourceWatch();
			
			IsInitialized = true;
			return true;
		}
		
		public void Cleanup()
		{
			if(!IsInitialized)
				return;
				
			CleanupSourceWatch();
			Catalog.Clear();
			IsInitialized = false;
		}
		
		public bool Reload()
		{
			if (!IsInitialized)
				return false;
				
			if( !Build(true) )
				return false;

			Assembly loadedDll = Load();
			
			// Loader was cancelled
			if(Dll == loadedDll) {
				return true;
			}

			// Parsing must come before ReplaceModules, which reads the new module types from the
			// catalog. Reinjection then covers every registered module, replaced or not.
			Dll = loadedDll;
			Catalog.Parse(loadedDll);
			
			ReplaceModules();
			Reinjection();
			
			// Subscribers receive this list itself, and it is cleared right after dispatch, so a
			// handler that keeps it must copy it.
			new Reloaded(){ ChangedSources = this.changedSources }.Dispatch();
			changedSources.Clear();
			return true;
		}
		
		public class Reloaded : MessageBase
		{
			public List<string> ChangedSources;
		}

		public class SourceChanged : MessageBase
		{
			public string Path;
		}
		
		// #. Message handling
		[Handler(ChoreScheme.SingleReboot)]
		private IEnumerator Handler(SourceChanged msg)
		{
			// If Reload fails or the assembly is unchanged, the paths stay queued for the next
			// successful reload.
			changedSources.Add(msg.Path);
			// Wait a moment to allow writing file complete
			yield return WaitFor.Seconds(0.3f);
			Reload();
		}
		
		// #. internal methods
		private void PrepareCatalog()
		{
			Catalog.Add<IModule>();
			Catalog.Add<EntityBase>();
			// Forwarding to GameSystem.AssemblyCatalog means that this assembly must be loaded first
			//	e.g. load runtime assembly -> load init script assembly(by forwarding)
			// In Editor, this forwarding should NOT be processed. To avoid complexity during break.
			if(!Application.isEditor)
				Catalog.Forward = GameSystem.AssemblyCatalog;
		}
		
		private void ReplaceModules()
		{
			// Only modules already registered under the same full type name are swapped. New
			// module types are not registered here.
			var moduleTypeDic = Catalog.ImplementedTypes[typeof(IModule)];
			foreach(var pair in moduleTypeDic) {
				Type type = pair.Value;
				IModule oldModule = GameSystem.ModuleManager.Find(type.FullName);
				if(oldModule == null)
					continue;
				// The old module is unregistered before its replacement is created and registered.
				GameSystem.UnregisterModule(oldModule);
				IModule newModule = Catalog.Create<IModule>(type.FullName);
				GameSystem.RegisterModule(newModule);
			}
		}
		
		private void Reinjection()
		{
			var list = GameSystem.ModuleManager.Modules;
			for(int i = 0; i < list.Count; ++i) {
				var info = list[i];
				GameSystem.TypeCatalog.Inject(info.Module);
			}
		}
		
		private void PrepareBuilder(DllBuilderSetting setting)
		{
			Setting = setting;
		}

		private bool Build(bool inMemory) {
			return false;
		}

		private Assembly Load() {
			return null;
		}

		private Assembly LoadAssemblyByBinary(string path) {
			// Do not use Assembly.Load(string) because its inside is
			//	LoadFrom(string, callerAssembly). It causes collision.
			byte[] bytes = File.ReadAllBytes( path );
			return Assembly.Load( bytes );
		}

		void InitializeSourceWatch()
		{
		}
		void CleanupSourceWatch()
		{
		}
	}
}
