/*
 * Entities that are set up in place rather than spawned from a pool, with zero to three setup
 * arguments. Each public Setup calls Cleanup first, so calling it again on a live entity tears
 * down the earlier state before the new run. It then injects [Part] fields and calls the derived
 * OnSetup. Success registers the entity with EntitySystem and sets IsInitialized. Failure runs
 * OnCleanup and Uninject and leaves the entity unregistered.
 */
namespace Melvezo
{
    public abstract class ResettableEntity : EntityBase, IResettableEntity
    {
        protected ResettableEntity()
        {
        }

        /// <summary>
        /// Return false to reject the setup; injected parts are then cleaned up again through
        /// Uninject.
        /// </summary>
        protected abstract bool OnSetup();

        public void Setup()
        {
            // Clears any earlier setup, which makes Setup callable repeatedly on the same
            // instance.
            Cleanup();
            GameSystem.Inject(this);
            // On failure IsInitialized is not written here, so it keeps whatever value Cleanup
            // left.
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


    public abstract class ResettableEntity<T1> : EntityBase, IResettableEntity<T1>
    {
        protected ResettableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1);

        /// <summary>
        /// Same sequence as the parameterless Setup, with arg1 passed on to OnSetup.
        /// </summary>
        public void Setup(T1 arg1)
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


    public abstract class ResettableEntity<T1, T2> : EntityBase, IResettableEntity<T1, T2>
    {
        protected ResettableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1, T2 arg2);

        /// <summary>
        /// Same sequence with two arguments.
        /// </summary>
        public void Setup(T1 arg1, T2 arg2)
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


    public abstract class ResettableEntity<T1, T2, T3> : EntityBase, IResettableEntity<T1, T2, T3>
    {
        protected ResettableEntity()
        {
        }

        protected abstract bool OnSetup(T1 arg1, T2 arg2, T3 arg3);

        /// <summary>
        /// Same sequence with three arguments.
        /// </summary>
        public void Setup(T1 arg1, T2 arg2, T3 arg3)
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
