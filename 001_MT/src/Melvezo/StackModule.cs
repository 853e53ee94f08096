/*
 * Lets modules stack on one another. PushModule registers a module above this one and links their
 * Top and Bottom references. Only the module with nothing above it gets the OnTop update hooks,
 * while every stacked module gets the Always hooks. Unregistering a module also unregisters the
 * module above it, so removal cascades upward.
 */
using UnityEngine;

namespace Melvezo {
	public class StackModule : IModule {
		public StackModule() {}
		public StackModule Top { get; private set; }
		public StackModule Bottom { get; private set; }

		public bool IsStacked { get { return (Top != null); } }

		void IModule.Update() {
			if(!IsStacked) UpdateOnTop();
			UpdateAlways();
		}

		void IModule.FixedUpdate() {
			if(!IsStacked) FixedUpdateOnTop();
			FixedUpdateAlways();
		}

		void IModule.LastUpdate() {
			if(!IsStacked) LastUpdateOnTop();
			LastUpdateAlways();
		}

		void IModule.OnRegistered() {
			OnRegistered();
		}

		/// <summary>
		/// First unregisters the module above, then detaches from the module below, which receives
		/// OnUnstacking and becomes the top again.
		/// </summary>
		void IModule.OnUnregistering() {
			if(IsStacked) {
				GameSystem.UnregisterModule(Top);
				Top = null;
			}
			if(Bottom != null) {
				Bottom.OnUnstacking();
				Bottom.Top = null;
				Bottom = null;
			}
			OnUnregistering();
		}

		protected T PushModule<T>(T module) where T : StackModule {
			if(IsStacked) {
				Debug.LogError("StackModule.PushModule(): Already stacked.");
				return null;
			}
			GameSystem.RegisterModule(module);
			Top = module;
			module.Bottom = this;
			OnStacked();
			return module;
		}

		/// <summary>
		/// Only the top module of a stack can pop itself; otherwise the call logs a message and
		/// does nothing.
		/// </summary>
		protected void PopModule() {
			if(Bottom == null) { Debug.Log("StackModule.PopModule(): Not stacked."); return; }
			if(IsStacked) { Debug.Log("StackModule.PopModule(): Not module on top."); return; }
			Bottom.OnUnstacking(); Bottom.Top = null; Bottom = null;
			GameSystem.UnregisterModule(this);
		}

		protected virtual void UpdateOnTop() {}
		protected virtual void UpdateAlways() {}
		protected virtual void OnRegistered() {}
		protected virtual void OnUnregistering() {}
		protected virtual void OnStacked() {}
		protected virtual void OnUnstacking() {}
		protected virtual void FixedUpdateOnTop() {}
		protected virtual void FixedUpdateAlways() {}
		protected virtual void LastUpdateOnTop() {}
		protected virtual void LastUpdateAlways() {}
	}
}
