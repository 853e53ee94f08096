/*
 * Keeps one LocalStorage object per type as a registered module and saves it either at once or
 * after a delay. The static helpers scan the registered modules, match on the stored Type and act
 * on the first match only, while SaveAll and SaveAllNow act on every storage module.
 * StorageModule<T> debounces Save calls in Update, saves when unregistering, and reports each
 * outcome as a SaveSucceeded or SaveFailed message.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Melvezo {
	public abstract class StorageModule : Module {
		public System.Type Type { get; protected set; }
		protected StorageModule() {}

		public abstract void Save();
		public abstract void SaveNow();
		public abstract void MakeDefault();
		public abstract void Delete();

		public static void Save<T>() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				if(module != null && module.Type == typeof(T)) {
					module.Save();
					break;
				}
			}
		}

		public static void SaveNow<T>() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				if(module != null && module.Type == typeof(T)) {
					module.SaveNow();
					break;
				}
			}
		}

		public static void SaveAll() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				if(module != null) {
					module.Save();
				}
			}
		}

		public static void SaveAllNow() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				module?.SaveNow();
			}
		}

		public static void MakeDefault<T>() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				if(module != null && module.Type == typeof(T)) {
					module.MakeDefault();
					break;
				}
			}
		}
		
		public static void Delete<T>() {
			for(int i=0;i<Melvezo.GameSystem.ModuleManager.Modules.Count;++i) {
				var module = Melvezo.GameSystem.ModuleManager.Modules[i].Module as StorageModule;
				if(module != null && module.Type == typeof(T)) {
					module.Delete();
					break;
				}
			}
		}
	}

	public class StorageModule<T> : StorageModule where T : LocalStorage, new() {
		public const float DEFAULT_SAVE_DELAY_INTERVAL = 3.0f;
		bool isSaveRequested;
		float saveRequestTime;

		public float SaveDelayInterval = DEFAULT_SAVE_DELAY_INTERVAL;
		SaveSucceeded saveSucceededMsg = new SaveSucceeded();

		public T Storage { get; private set; }
		public System.DateTime Timestamp { get { return Storage.Timestamp; } }

		/// <summary>
		/// Starts with default contents so Storage is usable before registration; OnRegistered then
		/// loads saved data, falling back to defaults when Load returns false.
		/// </summary>
		public StorageModule() {
			this.Type = typeof(T);
			Storage = new T();
			Storage.MakeDefault();
		}

		public override void OnRegistered() {
			if(!Storage.Load()) Storage.MakeDefault();
		}

		/// <summary>
		/// Each Save call pushes the deadline back. With the 3-second interval, a Save at 10.0
		/// followed by another at 12.0 saves on the first Update after 15.0.
		/// </summary>
		public override void Update() {
			if(isSaveRequested && (saveRequestTime + SaveDelayInterval < Time.realtimeSinceStartup)) {
				DoSave();
				isSaveRequested = false;
			}
		}

		/// <summary>
		/// Saves even when no request is pending, and leaves isSaveRequested unchanged.
		/// </summary>
		public override void OnUnregistering() {
			DoSave();
		}

		public override void Save() {
			isSaveRequested = true;
			saveRequestTime = Time.realtimeSinceStartup;
		}

		public override void SaveNow() {
			DoSave();
			isSaveRequested = false;
		}

		public override void MakeDefault() {
			Storage.MakeDefault();
		}

		public override void Delete() {
			Storage.Delete();
		}

		/// <summary>
		/// Only an IOException is turned into a SaveFailed message; any other exception propagates
		/// to the caller.
		/// </summary>
		void DoSave() {
			try {
				Storage.Save();
				saveSucceededMsg.Dispatch();
			}
			catch(IOException e) {
				new SaveFailed() {
					Output = e.Message
				}.Dispatch();
			}
		}

		public class SaveSucceeded : MessageBase {}
		public class SaveFailed : MessageBase {
			public string Output;
		}
	}
}
