/*
 * Root of all entities, giving each instance an Id from a static counter at construction. Begin*
 * injects, End* registers with EntitySystem and sets IsInitialized, and Revoke* undoes a failed
 * start. Cleanup tears down only an initialized entity, unregistering and then uninjecting it.
 */
using UnityEngine;

namespace Melvezo {
    /// <summary>
    /// 개체 (Entity) 
    /// 분리된 class를 하나로 묶기 위한 관리체계 
    /// </summary>
    public abstract class EntityBase {
        static int s_id;
        public bool IsInitialized { get; protected set; }
        public int Id { get; private set; }

        protected EntityBase() {
            // The first entity gets Id 1; the counter is never reset.
            Id = ++s_id;
        }

        public virtual void Update() {
        }

        public virtual void Cleanup() {
            if (!IsInitialized)
                return;

            OnCleanup();
            EntitySystem.Unregister(this);
            GameSystem.Uninject(this);
            IsInitialized = false;
        }

        protected void BeginInitialize() {
            GameSystem.Inject(this);
        }

        protected void EndInitialize() {
            EntitySystem.Register(this);
            IsInitialized = true;
        }

        /// <summary>
        /// No Unregister here, because registration only happens in End*.
        /// </summary>
        protected void RevokeInitialize() {
            OnCleanup();
            GameSystem.Uninject(this);
        }

        // Resettable entity support
        protected void BeginSetup() {
            // Any current state is cleaned up first, so calling Setup on a live entity restarts
            // it.
            Cleanup();
            GameSystem.Inject(this);
        }

        protected void EndSetup() {
            EntitySystem.Register(this);
            IsInitialized = true;
        }

        protected void RevokeSetup() {
            OnCleanup();
            GameSystem.Uninject(this);
        }

        protected abstract void OnCleanup();
    }
}
