using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
	public class ModuleManager
	{
		public class ModuleInfo
		{
			public IModule Module;
			public string ModuleName;
			public int Priority;
			public bool WaitToRemove;
			public int ExceptionCount;
		}

		public class LateUpdateModuleInfo
		{
			public ILateUpdate Module;
			public string ModuleName;
			public int Priority;
			public bool WaitToRemove;
			public int ExceptionCount;
		}


		public bool UseProfiler { get; set; }

		public List<ModuleInfo> Modules = new List<ModuleInfo>();
		public List<LateUpdateModuleInfo> LateUpdateModules = new List<LateUpdateModuleInfo>();


		private bool moduleListModified = false;
		private bool checkUnregistered = false;

		private ModuleInfo curModule;
		private LateUpdateModuleInfo curLateModule;


		public ModuleManager()
		{
		}

		public void Add(IModule module, int priority)
		{
			AddModule(module, priority);
			AddLateUpdateModule(module);
			moduleListModified = true;

			try
			{
				module.OnRegistered();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public bool Remove(IModule module)
		{
			int index = FindIndex(module);
			if (index == -1 || Modules[index].WaitToRemove)
				return false;

			try
			{
				module.OnUnregistering();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			RemoveLateUpdateModule(module);
			RemoveModule(module);
			moduleListModified = true;
			return true;
		}
			

		public TModule Find<TModule>() where TModule : class, IModule
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo moduleInfo = Modules[i];
				TModule module = moduleInfo.Module as TModule;
				if (module != null && !moduleInfo.WaitToRemove)
					return module;
			}
			return null;
		}

		public void Gather<T>(List<T> list) where T : class, IModule
		{
			list.Clear();
			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo moduleInfo = Modules[i];
				T module = moduleInfo.Module as T;
				if (module != null && !moduleInfo.WaitToRemove)
				{
					list.Add(module);
				}
			}
		}

		public IModule Find(Type type)
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo moduleInfo = Modules[i];
				if (moduleInfo.Module.GetType() == type && !moduleInfo.WaitToRemove)
					return moduleInfo.Module;
			}
			return null;
		}

		public IModule Find(string typeName)
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo moduleInfo = Modules[i];
				Type type = moduleInfo.Module.GetType();
	#if UNITY_WSA // fullname not exist in Platform Specific Target
				if (type.Name == typeName)
				{
					if (!moduleInfo.WaitToRemove)
						return moduleInfo.Module;
				}
	#else
				if (type.Name == typeName || type.FullName == typeName)
				{
					if (!moduleInfo.WaitToRemove)
						return moduleInfo.Module;
				}
	#endif
			}
			return null;
		}


		public void Update()
		{
			BeginUpdate();
			try
			{
				for (int i = 0; i < Modules.Count; i++)
				{
					curModule = Modules[i];

					if (curModule.WaitToRemove)
					{
						checkUnregistered = true;
						continue;
					}

					try
					{
						BeginProfile(curModule.ModuleName);
						curModule.Module.Update();
						EndProfile();
					}
					catch (Exception e)
					{
						HandleExceptionOnUpdate(e);
					}

					// Does update causes modification of ModuleManager?
					if (moduleListModified)
					{
						i = FindIndex(curModule.Module); // curModule will be invalid if the module removed itself.
						moduleListModified = false;
						checkUnregistered = true;
					}
				}
			}
			catch (Exception e)
			{
				HandleExceptionOnUpdate(e);
			}
			EndUpdate();
		}

		public void FixedUpdate()
		{
			BeginUpdate();
			try
			{
				for (int i = 0; i < Modules.Count; i++)
				{
					curModule = Modules[i];

					if (curModule.WaitToRemove)
					{
						checkUnregistered = true;
						continue;
					}

					try
					{
						BeginProfile(curModule.ModuleName);
						curModule.Module.FixedUpdate();
						EndProfile();
					}
					catch (Exception e)
					{
						HandleExceptionOnUpdate(e);
					}

					// Does update causes modification of ModuleManager?
					if (moduleListModified)
					{
						i = FindIndex(curModule.Module); // curModule will be invalid if the module removed itself.
						moduleListModified = false;
						checkUnregistered = true;
					}
				}
			}
			catch (Exception e)
			{
				HandleExceptionOnUpdate(e);
			}
			EndUpdate();
		}

		public void LastUpdate()
		{
			BeginUpdate();
			try
			{
				for (int i = Modules.Count - 1; 0 <= i; i--)
				{
					curModule = Modules[i];

					if (curModule.WaitToRemove)
					{
						checkUnregistered = true;
						continue;
					}

					try
					{
						BeginProfile(curModule.ModuleName);
						curModule.Module.LastUpdate();
						EndProfile();
					}
					catch (Exception e)
					{
						HandleExceptionOnUpdate(e);
					}

					// Does update causes modification of ModuleManager?
					if (moduleListModified)
					{
						i = FindIndex(curModule.Module); // curModule will be invalid if the module removed itself.
						moduleListModified = false;
						checkUnregistered = true;
					}
				}
			}
			catch (Exception e)
			{
				HandleExceptionOnUpdate(e);
			}
			EndUpdate();
		}

		public void LateUpdate()
		{
			BeginUpdate();
			try
			{
				for (int i = 0; i < LateUpdateModules.Count; i++)
				{
					curLateModule = LateUpdateModules[i];

					if (curLateModule.WaitToRemove)
					{
						checkUnregistered = true;
						continue;
					}

					try
					{
						BeginProfile(curLateModule.ModuleName);
						curLateModule.Module.LateUpdate();
						EndProfile();
					}
					catch (Exception e)
					{
						HandleExceptionOnUpdate(e);
					}

					// Does update causes modification of ModuleManager?
					if (moduleListModified)
					{
						i = FindIndex(curLateModule.Module); // curModule will be invalid if the module removed itself.
						moduleListModified = false;
						checkUnregistered = true;
					}
				}
			}
			catch (Exception e)
			{
				HandleExceptionOnUpdate(e);
			}
			EndUpdate();
		}

		public void Cleanup(bool force = false)
		{
			if (force)
			{
				Modules.Clear();
				LateUpdateModules.Clear();
				return;
			}

			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo info = Modules[i];
				if (!info.WaitToRemove)
					Remove(info.Module);
			}
			RemoveUnregisteredModules();
		}


		private int FindIndex(IModule module)
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i].Module == module)
					return i;
			}
			return -1;
		}

		private int FindIndex(ILateUpdate module)
		{
			for (int i = 0; i < LateUpdateModules.Count; i++)
			{
				if (LateUpdateModules[i].Module == module)
					return i;
			}
			return -1;
		}


		private void RemoveUnregisteredModules()
		{
			Modules.RemoveAll(m => m.WaitToRemove);
			LateUpdateModules.RemoveAll(m => m.WaitToRemove);
		}

		private void AddModule(IModule module, int priority)
		{
			ModuleInfo moduleInfo = new ModuleInfo();
			moduleInfo.Module = module;
			moduleInfo.ModuleName = module.GetType().Name;
			moduleInfo.Priority = priority;

			Modules.InsertOrAdd(moduleInfo, m => m.Priority > priority);
			moduleListModified = true;
		}

		private void AddLateUpdateModule(object module)
		{
			ILateUpdate lateModule = module as ILateUpdate;
			if (lateModule == null)
				return;

			LateUpdateModuleInfo lateModuleInfo = new LateUpdateModuleInfo();
			lateModuleInfo.Module = lateModule;
			lateModuleInfo.ModuleName = module.GetType().Name;
			lateModuleInfo.Priority = lateModule.LateUpdatePriority;

			LateUpdateModules.InsertOrAdd(lateModuleInfo, m => m.Priority > lateModuleInfo.Priority);
			moduleListModified = true;
		}

		private void RemoveModule(IModule module)
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				ModuleInfo moduleInfo = Modules[i];
				if (moduleInfo.Module == module)
				{
					moduleInfo.WaitToRemove = true;
					moduleListModified = true;
					break;
				}
			}
		}

		private void RemoveLateUpdateModule(object module)
		{
			ILateUpdate lateModule = module as ILateUpdate;
			if (lateModule == null)
				return;

			for (int i = 0; i < LateUpdateModules.Count; i++)
			{
				LateUpdateModuleInfo moduleInfo = LateUpdateModules[i];
				if (moduleInfo.Module == module)
				{
					moduleInfo.WaitToRemove = true;
					moduleListModified = true;
					break;
				}
			}
		}

		private void BeginUpdate()
		{
			moduleListModified = false;
			checkUnregistered = false;
		}

		private void EndUpdate()
		{
			curModule = null;
			curLateModule = null;

			if (checkUnregistered)
				RemoveUnregisteredModules();
		}

		private void BeginProfile(string sectionName)
		{
			if (UseProfiler)
			{
			}
		}

		private void EndProfile()
		{
			if (UseProfiler)
			{
			}
		}

		private void HandleExceptionOnUpdate(Exception e)
		{
			Debug.LogException(e);
			EndProfile();

			// Too many exception will be the direct sign of module's fatal error.
			// We guess this in the EDITOR ONLY mode.
			if (!ApplicationEx.IsEditingMode)
				return;

			if (curLateModule != null)
			{
				curLateModule.ExceptionCount++;
				if (100 < curLateModule.ExceptionCount)
				{
					curLateModule.WaitToRemove = true;
					Debug.LogError("ModuleManager.AddExceptionCount(): Too many exception. Module unregistered: " + curLateModule.Module.GetType());
				}
			}

			if (curModule != null)
			{
				curModule.ExceptionCount++;
				if (100 < curModule.ExceptionCount)
				{
					curModule.WaitToRemove = true;
					Debug.LogError("ModuleManager.AddExceptionCount(): Too many exception. Module unregistered: " + curModule.Module.GetType());
				}
			}
		}
	}
}
