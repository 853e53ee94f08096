/*
 * Runs a subclass through three phases, PreStep, PeriStep and PostStep, driven from Update. Each
 * phase's Enter is called once, its Update is called each frame until it returns true, and then
 * its Exit is called. After PostStep ends, the module unregisters itself.
 */
using UnityEngine;

namespace Melvezo {
	public class StepModule : IModule {
		public enum Step {
			Unregistered,
			PreStep,
			PeriStep,
			PostStep
		}

		public StepModule() {}
		public Step CurrentStep;

		void IModule.Update() {
			if(CurrentStep == Step.Unregistered) {
				CurrentStep = Step.PreStep;
				PreStep_Enter();
			}
			// The loop lets several phases finish in one frame; with the default Update hooks
			// returning true, all three phases run and the module unregisters during its first
			// Update.
			while(true) {
				switch(CurrentStep) {
					case Step.PreStep:
					{
						if(!PreStep_Update()) return;
						PreStep_Exit();
						CurrentStep = Step.PeriStep;
						PeriStep_Enter();
						break;
					}
					case Step.PeriStep:
					{
						if(!PeriStep_Update()) return;
						PeriStep_Exit();
						CurrentStep = Step.PostStep;
						PostStep_Enter();
						break;
					}
					case Step.PostStep:
					{
						if(!PostStep_Update()) return;
						PostStep_Exit();
						CurrentStep = Step.Unregistered;
						GameSystem.UnregisterModule(this);
						return;
					}
				}
			}
		}
		void IModule.FixedUpdate() {}
		void IModule.LastUpdate() {}
		public virtual void OnRegistered() {}
		public virtual void OnUnregistering() {}

		protected virtual void PreStep_Enter() {}
		protected virtual bool PreStep_Update() { return true; }
		protected virtual void PreStep_Exit() {}
		protected virtual void PeriStep_Enter() {}
		protected virtual bool PeriStep_Update() { return true; }
		protected virtual void PeriStep_Exit() {}
		protected virtual void PostStep_Enter() {}
		protected virtual bool PostStep_Update() { return true; }
		protected virtual void PostStep_Exit() {}
	}
}
