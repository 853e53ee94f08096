/*
 * Keeps a list of spare objects for each runtime type and hands them out again instead of
 * allocating. Despawn files an object under obj.GetType(), and the Spawn overloads take from the
 * list for the requested type, creating a new instance when that list is empty. A list is created
 * the first time any method meets a type. Nothing is locked, so a Pool belongs to one thread;
 * SyncPool is the locked counterpart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// 提供动态类型对象池。
    /// 注意：
    /// 使用此类型时，在Despawn一个对象前，确保所有对该对象的引用都已失效，否则的话Spawn该对象时会出问题。
    /// </summary>
    public class Pool
    {
        private Dictionary<Type, List<object>> poolMap = new Dictionary<Type, List<object>>();

        private const int DEFAULT_CAPACITY = 8;

        public T Spawn<T>() where T : class, new()
        {
            var pool = poolMap.GetOrDefault(typeof(T));

            if (null == pool)
            {
                pool = new List<object>(DEFAULT_CAPACITY);
                poolMap.Add(typeof(T), pool);
            }

            // When the list is empty a fresh object is built and the pool is left unchanged, so
            // the first spawns of a type always allocate.
            if (pool.Count == 0)
            {
                return new T();
            }

            object obj = pool.RemoveLast();
            return obj as T;
        }

        /// <summary>
        /// Unlike Spawn&lt;T&gt;, this returns null instead of allocating, which is why T needs no
        /// parameterless constructor.
        /// </summary>
        public T SpawnIfCapable<T>() where T : class
        {
            var pool = poolMap.GetOrDefault(typeof(T));

            if (null == pool)
            {
                pool = new List<object>(DEFAULT_CAPACITY);
                poolMap.Add(typeof(T), pool);
            }

            if (pool.Count == 0)
            {
                return null;
            }

            object obj = pool.RemoveLast();
            return obj as T;
        }

        public object Spawn(Type t)
        {
            var pool = poolMap.GetOrDefault(t);

            if (null == pool)
            {
                pool = new List<object>(DEFAULT_CAPACITY);
                poolMap.Add(t, pool);
            }

            if (pool.Count == 0)
            {
                return Activator.CreateInstance(t);
            }

            var obj = pool.RemoveLast();
            return obj;
        }

        public void Despawn(object obj)
        {
            // The key is the exact runtime type, so an object despawned as a subclass comes back
            // only when that subclass is spawned. A null obj throws NullReferenceException here.
            Type t = obj.GetType();
            var pool = poolMap.GetOrDefault(t);

            if (null == pool)
            {
                pool = new List<object>(DEFAULT_CAPACITY);
                poolMap.Add(t, pool);
            }

            pool.Add(obj);
        }

        public void Clear()
        {
            poolMap.Clear();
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
