/*
 * Base module whose lifecycle hooks all do nothing, so subclasses override only the ones they
 * need.
 */
using UnityEngine;

namespace Melvezo {
	public class Module : IModule {
		public Module() {}
		public virtual void OnRegistered() {}
		public virtual void OnUnregistering() {}
		public virtual void Update() {}
		public virtual void FixedUpdate() {}
		public virtual void LastUpdate() {}
	}
}
