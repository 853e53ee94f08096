/*
 * Single-type pool that keeps spare T objects in one list. Spawn reuses the last despawned object
 * or constructs a new one, and Despawn adds an object back. It has no locking; SyncPool<T> is the
 * locked variant.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// 提供静态类型对象池。
    /// 注意：
    /// 使用此类型时，在Despawn一个对象前，确保所有对该对象的引用都已失效，否则的话Spawn该对象时会出问题。
    /// </summary>
    public class Pool<T> where T : class, new()
    {
        private List<T> pool;

        public Pool()
        {
            pool = new List<T>();
        }

        /// <summary>
        /// capacity only presizes the list; the pool still starts empty and can grow past it.
        /// </summary>
        public Pool(int capacity)
        {
            pool = new List<T>(capacity);
        }

        public T Spawn()
        {
            return pool.Count == 0 ? new T() : pool.RemoveLast();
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
}
