using UnityEngine;

namespace Melvezo
{
	/// <summary>
	/// Setup runs Cleanup, injects, validates with OnSetup, and registers. IsInitialized is set
	/// only when every step succeeds.
	/// </summary>
	public abstract class FormalFSMPartBase : FSMPartBase, IResettableEntity
	{
		// #. virtual methods
		public abstract void SetContext(object context);

		protected abstract bool OnSetup();

		public void Setup()
		{
			// Cleanup runs first so that a repeated Setup starts from a cleared state.
			Cleanup();

			// Inject by automated DI system
			GameSystem.Inject(this);

			// Validate
			if(!OnSetup()) {
				// When validation fails, the injection is undone and registration is skipped.
				OnCleanup();
				GameSystem.Uninject(this);
				return;
			}
			
			// Register at entity system to recognize life time
			EntitySystem.Register(this);
			
			IsInitialized = true;
		}
	}

	public abstract class FormalFSMPart<TContext> : FormalFSMPartBase where TContext : class
	{
		public TContext Context { get; protected set; }

		public override void SetContext(object context)
		{
			// A context of another type gives null instead of throwing.
			Context = context as TContext;
		}
	}
}
