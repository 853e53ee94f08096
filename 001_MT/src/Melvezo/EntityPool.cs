/*
 * Pools entity instances. Spawn takes an instance from the pool and runs the Setup overload that
 * matches its argument count, and Despawn cleans the entity up before handing it back to the pool.
 */
namespace Melvezo {
    /// <summary>
    /// Entity, Message allucator
    /// </summary>
    public class EntityPool {
        /// <summary>
        /// Declared on the non-generic base, so every closed EntityPool&lt;T&gt; shares this one
        /// Pool instead of getting its own static.
        /// </summary>
        protected static Pool Pool = new Pool();
    }

    public class EntityPool<T> : EntityPool where T : class, IResettableEntityBase, new() {
        public static T Spawn() {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity;
            if (e == null) {
            UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 0 argument: " + typeof(T));
                return default(T);
            }
            e.Setup();
            return t;
        }

        public static T Spawn<T1>(T1 arg1) {
            var t = Pool.Spawn<T>();
            // T must implement the IResettableEntity form whose type parameters match the argument
            // types; otherwise the call logs an error and returns null.
            var e = t as IResettableEntity<T1>;
            if (e == null) {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 1 argument: " + typeof(T));
                return default(T);
            }
            e.Setup(arg1);
            return t;
        }

        public static T Spawn<T1, T2>(T1 arg1, T2 arg2) {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity<T1, T2>;
            if (e == null) {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 2 argument: " + typeof(T));
                return default(T);
            }
            e.Setup(arg1, arg2);
            return t;
        }

        public static T Spawn<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3) {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity<T1, T2, T3>;
            if (e == null) {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 3 argument: " + typeof(T));
                return default(T);
            }
            e.Setup(arg1, arg2, arg3);
            return t;
        }

        /// <summary>
        /// Null is ignored.
        /// </summary>
        public static void Despawn(T e) {
            if (e == null)
                return;
            e.Cleanup();
			Pool.Despawn(e);
        }

        public static void Despawn(ref T e) {
            if (e == null)
                return;
            e.Cleanup();
			Pool.Despawn(e);
            // The ref overload also clears the caller's variable, so the caller no longer holds
            // the pooled instance.
            e = default(T);
        }
    }
}
