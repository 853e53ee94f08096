/*
 * Per-thread version of Pool<T>. Each thread gets its own Instance, a single list of spare T
 * objects, found through a thread data slot that belongs to this TlsPool. Spawn takes from the
 * calling thread's list or builds a new T, SpawnIfCapable returns null instead of building, and
 * Despawn adds to the caller's list. The constructor's capacity is stored and used to presize each
 * thread's list when it is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// 提供静态类型对象池。每个线程都独立维护自己的一个对象池。
    /// 注意：
    /// 使用此类型时，在Despawn一个对象前，确保所有对该对象的引用都已失效，否则的话Spawn该对象时会出问题。
    /// </summary>
    public class TlsPool<T> where T : class, new()
    {
        public class Instance
        {
            private List<T> pool;

            public Instance(int initialCapacity)
            {
                pool = new List<T>(initialCapacity);
            }

            public T Spawn()
            {
                return pool.Count == 0 ? new T() : pool.RemoveLast();
            }

            public T SpawnIfCapable()
            {
                return pool.Count == 0 ? null : pool.RemoveLast();
            }

            public void Despawn(T obj)
            {
                pool.Add(obj);
            }

            public void Clear()
            {
                pool.Clear();
            }

            [Conditional("SUF_DEBUG"), AssertionMethod]
            private void DebugCheckDuplication(T obj)
            {
                if (pool.Contains(obj))
                {
                    throw new Exception("Same object despawned again: " + obj.GetType());
                }
            }
        }

        /// <summary>
        /// This is read each time a thread's Instance is created; the default 0 gives each new list
        /// no preallocated room.
        /// </summary>
        private int initialCapacity;
        private LocalDataStoreSlot slot;

        public TlsPool(int capacity = 0)
        {
            initialCapacity = capacity;
            slot = System.Threading.Thread.AllocateDataSlot();
        }

        public T Spawn()
        {
            return GetInstance().Spawn();
        }

        public T SpawnIfCapable()
        {
            return GetInstance().SpawnIfCapable();
        }

        public void Despawn(T obj)
        {
            GetInstance().Despawn(obj);
        }

        public void Clear()
        {
            // Clears only the calling thread's list; other threads keep their spare objects.
            GetInstance().Clear();
        }

        public Instance GetInstance()
        {
            var ret = System.Threading.Thread.GetData(slot) as Instance;
            if (ret == null)
            {
                ret = new Instance(initialCapacity);
                System.Threading.Thread.SetData(slot, ret);
            }
            return ret;
        }
    }
}
