/*
 * Base for pooled entities: Spawn and Despawn move instances to and from a single static Pool
 * shared by all derived types. IsInPool guards Cleanup, and a static counter detects construction
 * outside Spawn.
 */
using UnityEngine;


namespace Melvezo
{
    public abstract class PoolableEntityBase : EntityBase
    {
        protected static Pool Pool = new Pool();
        /// <summary>
        /// Raised in Spawn before the pool is asked for an instance, and lowered by each
        /// constructor run.
        /// </summary>
        private static int spawnCallCount = 0;

        protected bool IsDespawning;
        protected bool IsInPool;

        protected PoolableEntityBase()
        {
            // A constructor run with no pending Spawn drives the counter below zero. For example,
            // a direct new while the count is 0 gives -1 and logs an error.
            if (--spawnCallCount < 0)
            {
                Debug.LogError("PoolableEntity should be created by Spawn(): " + GetType().FullName);
            }
        }

        protected static TDerived Spawn<TDerived>() where TDerived : PoolableEntityBase, new()
        {
            ++spawnCallCount;
            TDerived e = Pool.Spawn<TDerived>();
            e.IsInPool = false;
            return e;
        }

        public override void Cleanup()
        {
            // Refuses cleanup while pooled; Spawn clears IsInPool before any Setup calls Cleanup.
            if (IsInPool)
            {
                Debug.LogError("PoolableEntity.Cleanup(): Should not be invoked to object in pool: " + GetType().FullName);
                return;
            }

            base.Cleanup();
        }


        public void Despawn()
        {
            IsDespawning = true;
            // Calls EntityBase.Cleanup directly, not this class's override; IsInPool is set only
            // after the pool has taken the object.
            base.Cleanup();
            Pool.Despawn(this);
            IsDespawning = false;
            IsInPool = true;
        }

        public static void Despawn<T>(ref T e) where T : PoolableEntityBase
        {
            // A null reference is a no-op. Otherwise the caller's variable is set to null after
            // despawning.
            if (e == null)
            {
                return;
            }

            e.Despawn();
            e = null;
        }
    }
}
