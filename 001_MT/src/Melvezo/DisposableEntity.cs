/*
 * Base classes for entities that are initialized once, with zero to three typed arguments. Each
 * Initialize injects through GameSystem, runs the subclass's OnInitialize, and only on success
 * registers with EntitySystem and sets IsInitialized. A false return from OnInitialize is undone
 * with OnCleanup and Uninject, which leaves the entity uninitialized so Initialize may be tried
 * again.
 */
using UnityEngine;

namespace Melvezo {
    public abstract class DisposableEntity : EntityBase, IDisposableEntity {
        protected DisposableEntity() {
        }

        public void Initialize() {
            // A second call while initialized is rejected with an error log instead of re-running
            // setup; call Cleanup first, which clears IsInitialized, to initialize again.
            if (IsInitialized) {
                Debug.LogError("DisposableEntity.Initialize(): Already initialized: " + GetType().FullName);
                return;
            }

            // Injection precedes OnInitialize so the override runs with whatever GameSystem.Inject
            // provides.
            GameSystem.Inject(this);
            if (!OnInitialize()) {
                // OnCleanup runs here on a partly built entity, so overrides must cope with state
                // that OnInitialize never finished.
                OnCleanup();
                GameSystem.Uninject(this);
                return;
            }

            EntitySystem.Register(this);
            IsInitialized = true;
        }

        /// <summary>
        /// Return false to abort; the entity is then neither registered nor marked initialized.
        /// </summary>
        protected abstract bool OnInitialize();
    }

    public abstract class DisposableEntity<T1> : EntityBase, IDisposableEntity<T1> {
        protected DisposableEntity() {
        }

        /// <summary>
        /// Same sequence as the parameterless form, with the argument passed straight to
        /// OnInitialize.
        /// </summary>
        public void Initialize(T1 arg1) {
            if (IsInitialized) {
                Debug.LogError("DisposableEntity.Initialize(): Already initialized: " + GetType().FullName);
                return;
            }

            GameSystem.Inject(this);
            if (!OnInitialize(arg1)) {
                OnCleanup();
                GameSystem.Uninject(this);
                return;
            }

            EntitySystem.Register(this);
            IsInitialized = true;
        }

        protected abstract bool OnInitialize(T1 arg1);
    }

    public abstract class DisposableEntity<T1, T2> : EntityBase, IDisposableEntity<T1, T2> {
        protected DisposableEntity() {
        }

        public void Initialize(T1 arg1, T2 arg2) {
            if (IsInitialized) {
                Debug.LogError("DisposableEntity.Initialize(): Already initialized: " + GetType().FullName);
                return;
            }

            GameSystem.Inject(this);
            if (!OnInitialize(arg1, arg2)) {
                OnCleanup();
                GameSystem.Uninject(this);
                return;
            }

            EntitySystem.Register(this);
            IsInitialized = true;
        }

        protected abstract bool OnInitialize(T1 arg1, T2 arg2);
    }

    public abstract class DisposableEntity<T1, T2, T3> : EntityBase, IDisposableEntity<T1, T2, T3> {
        protected DisposableEntity() {
        }

        public void Initialize(T1 arg1, T2 arg2, T3 arg3) {
            if (IsInitialized) {
                Debug.LogError("DisposableEntity.Initialize(): Already initialized: " + GetType().FullName);
                return;
            }
            GameSystem.Inject(this);
            if (!OnInitialize(arg1, arg2, arg3)) {
                OnCleanup();
                GameSystem.Uninject(this);
                return;
            }
            EntitySystem.Register(this);
            IsInitialized = true;
        }

        protected abstract bool OnInitialize(T1 arg1, T2 arg2, T3 arg3);
    }
}
