/*
 * Locked version of the type-keyed pool. Every read or change of syncPoolMap and its lists happens
 * inside lock(syncPoolMap), so several threads can spawn and despawn at the same time. It offers
 * only the generic Spawn<T>, Despawn and Clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// 提供线程安全的动态类型对象池。
    /// 注意：
    /// 使用此类型时，在Despawn一个对象前，确保所有对该对象的引用都已失效，否则的话Spawn该对象时会出问题。
    /// </summary>
    public class SyncPool
    {
        private const int DEFAULT_CAPACITY = 8;

        private Dictionary<Type, List<object>> syncPoolMap = new Dictionary<Type, List<object>>();

        public T Spawn<T>() where T : class, new()
        {
            lock (syncPoolMap)
            {
                var pool = syncPoolMap.GetOrDefault(typeof(T));

                if (null == pool)
                {
                    pool = new List<object>(DEFAULT_CAPACITY);
                    syncPoolMap.Add(typeof(T), pool);
                }

                // Keeping new T() inside the lock makes the count check and the removal one step,
                // but other threads wait while the constructor runs.
                return pool.Count == 0 ? new T() : pool.RemoveLast() as T;
            }
        }

        public void Despawn(object obj)
        {
            // GetType needs no shared state, so it runs before the lock is taken; a null obj
            // throws before locking.
            Type t = obj.GetType();

            lock (syncPoolMap)
            {
                var pool = syncPoolMap.GetOrDefault(t);

                if (null == pool)
                {
                    pool = new List<object>(DEFAULT_CAPACITY);
                    syncPoolMap.Add(t, pool);
                }

                pool.Add(obj);
            }
        }

        public void Clear()
        {
            lock (syncPoolMap)
            {
                syncPoolMap.Clear();
            }
        }

        [Conditional("SUF_DEBUG"), AssertionMethod]
        private void DebugCheckDuplication(List<object> pool, object obj)
        {
            if (pool.Contains(obj))
            {
                throw new Exception("Same object despawned again: " + obj.GetType());
            }
        }
    }
}
