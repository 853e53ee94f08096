/*
 * Typed spawn front ends for pooled entities, taking zero to three setup arguments. Each static
 * Spawn takes an instance from PoolableEntityBase.Spawn, which also clears IsInPool, then runs the
 * private Setup. Setup resets the entity with Cleanup, injects its [Part] fields, and calls the
 * derived OnSetup. On success the entity is registered with EntitySystem and marked initialized.
 * On failure OnCleanup and Uninject undo the setup, yet Spawn still returns the instance,
 * unregistered and not despawned.
 */
namespace Melvezo
{
    /// <summary>
    /// TDerived is expected to derive from this same PoolableEntity&lt;TDerived&gt; class; the
    /// constraint only requires PoolableEntityBase.
    /// </summary>
    public abstract class PoolableEntity<TDerived> : PoolableEntityBase where TDerived : PoolableEntityBase, new()
    {
        protected PoolableEntity()
        {
        }


        /// <summary>
        /// Return false to reject the spawn; parts are already injected when this runs.
        /// </summary>
        protected abstract bool OnSetup();

        public static TDerived Spawn()
        {
            TDerived e = PoolableEntityBase.Spawn<TDerived>();
            // The cast reaches the private Setup. If TDerived does not derive from this class,
            // local is null and the next line throws NullReferenceException.
            var local = e as PoolableEntity<TDerived>;
            local.Setup();
            return e;
        }

        private void Setup()
        {
            // An instance reused from the pool still holds its previous state, so it is cleaned
            // first. This runs after PoolableEntityBase.Spawn has set IsInPool to false, so the
            // in-pool guard in Cleanup does not trigger.
            Cleanup();
            GameSystem.Inject(this);
            // Register and IsInitialized happen only on success; the failure branch changes
            // neither.
            if (OnSetup() == false)
            {
                OnCleanup();
                GameSystem.Uninject(this);
            }
            else
            {
                EntitySystem.Register(this);
                IsInitialized = true;
            }
        }
    }


    public abstract class PoolableEntity<TDerived, T1> : PoolableEntityBase where TDerived : PoolableEntityBase, new()
    {
        protected PoolableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1);

        public static TDerived Spawn(T1 arg1)
        {
            TDerived e = PoolableEntityBase.Spawn<TDerived>();
            // Same flow as the parameterless Spawn, passing arg1 through to OnSetup.
            var local = e as PoolableEntity<TDerived, T1>;
            local.Setup(arg1);
            return e;
        }

        private void Setup(T1 arg1)
        {
            Cleanup();
            GameSystem.Inject(this);
            if (OnSetup(arg1) == false)
            {
                OnCleanup();
                GameSystem.Uninject(this);
            }
            else
            {
                EntitySystem.Register(this);
                IsInitialized = true;
            }
        }
    }


    public abstract class PoolableEntity<TDerived, T1, T2> : PoolableEntityBase where TDerived : PoolableEntityBase, new()
    {
        protected PoolableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1, T2 arg2);

        public static TDerived Spawn(T1 arg1, T2 arg2)
        {
            TDerived e = PoolableEntityBase.Spawn<TDerived>();
            // Same flow with two arguments.
            var local = e as PoolableEntity<TDerived, T1, T2>;
            local.Setup(arg1, arg2);
            return e;
        }

        private void Setup(T1 arg1, T2 arg2)
        {
            Cleanup();
            GameSystem.Inject(this);
            if (OnSetup(arg1, arg2) == false)
            {
                OnCleanup();
                GameSystem.Uninject(this);
            }
            else
            {
                EntitySystem.Register(this);
                IsInitialized = true;
            }
        }
    }


    public abstract class PoolableEntity<TDerived, T1, T2, T3> : PoolableEntityBase where TDerived : PoolableEntityBase, new()
    {
        protected PoolableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1, T2 arg2, T3 arg3);

        public static TDerived Spawn(T1 arg1, T2 arg2, T3 arg3)
        {
            TDerived e = PoolableEntityBase.Spawn<TDerived>();
            // Same flow with three arguments.
            var local = e as PoolableEntity<TDerived, T1, T2, T3>;
            local.Setup(arg1, arg2, arg3);
            return e;
        }

        private void Setup(T1 arg1, T2 arg2, T3 arg3)
        {
            Cleanup();
            GameSystem.Inject(this);
            if (OnSetup(arg1, arg2, arg3) == false)
            {
                OnCleanup();
                GameSystem.Uninject(this);
            }
            else
            {
                EntitySystem.Register(this);
                IsInitialized = true;
            }
        }
    }
}
