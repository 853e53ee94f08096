/*
 * Typed front end for bomb pools. Each Spawn overload takes a bomb from EntityPool<T> with one to
 * three setup arguments, records the spawner, and dispatches a shared Spawned message. Despawn
 * returns a bomb to EntityPool<T> only when it really is a T.
 */
using Melvezo;

namespace MT
{
    /// <summary>
    /// <see cref="Bomb"/>의 제네릭
    /// </summary>
    /// <typeparam name="T">폭탄 스크립트 형태</typeparam>
    public sealed class Bomb<T> where T : Bomb, IResettableEntityBase, new()
    {
        /// <summary>
        /// Static, so one message instance per T is shared by every spawn and overwritten each
        /// time.
        /// </summary>
        static Bomb.Spawned spawnedMsg = new Bomb.Spawned();

        public static T Spawn<T1>(IBombSpawnable spawner, T1 arg1)
        {
            var bomb = EntityPool<T>.Spawn(arg1);
            bomb.Spawner = spawner;
            DispatchSpawned(spawner, bomb);
            return bomb;
        }

        public static T Spawn<T1, T2>(IBombSpawnable spawner, T1 arg1, T2 arg2)
        {
            var bomb = EntityPool<T>.Spawn(arg1, arg2);
            bomb.Spawner = spawner;
            DispatchSpawned(spawner, bomb);
            return bomb;
        }

        public static T Spawn<T1, T2, T3>(IBombSpawnable spawner, T1 arg1, T2 arg2, T3 arg3)
        {
            var bomb = EntityPool<T>.Spawn(arg1, arg2, arg3);
            bomb.Spawner = spawner;
            DispatchSpawned(spawner, bomb);
            return bomb;
        }

        public static void Despawn(Bomb bomb)
        {
            // A bomb of another type logs an error and is not returned to any pool.
            if (!(bomb is T))
            {
                UnityEngine.Debug.LogErrorFormat("{0} is not {1}", bomb.GetType(), typeof(T));
                return;
            }
            EntityPool<T>.Despawn(bomb as T);
        }

        static void DispatchSpawned(IBombSpawnable spawner, Bomb bomb)
        {
            spawnedMsg.Spawner = spawner;
            spawnedMsg.Bomb = bomb;
            spawnedMsg.Dispatch();
        }
    }
}
