/*
 * Gives each thread its own type-keyed pool. TlsPool holds a thread data slot, and every public
 * call first fetches the calling thread's Instance through GetInstance, which creates it on first
 * use. An Instance works like Pool, with one list per runtime type, and needs no locking because
 * only its own thread reaches it. Objects despawned on one thread can only be spawned again on
 * that thread, and Clear empties only the caller's Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// 提供动态类型对象池。每个线程都独立维护自己的一个对象池。
    /// 注意：
    /// 使用此类型时，在Despawn一个对象前，确保所有对该对象的引用都已失效，否则的话Spawn该对象时会出问题。
    /// </summary>
    public class TlsPool
    {
        public class Instance
        {
            private Dictionary<Type, List<object>> objMap;

            public Instance()
            {
                objMap = new Dictionary<Type, List<object>>();
            }

            public T Spawn<T>() where T : class, new()
            {
                List<object> pool = objMap.GetOrNew(typeof(T));
                return pool.Count == 0 ? new T() : pool.RemoveLast() as T;
            }

            public T SpawnIfCapable<T>() where T : class
            {
                List<object> pool = objMap.GetOrNew(typeof(T));
                return pool.Count == 0 ? null : pool.RemoveLast() as T;
            }

            public object Spawn(Type t)
            {
                List<object> pool = objMap.GetOrNew(t);
                return pool.Count == 0 ? Activator.CreateInstance(t) : pool.RemoveLast();
            }

            public void Despawn(object obj)
            {
                // The key is the exact runtime type, matching the typeof(T) or t used by the Spawn
                // overloads.
                List<object> pool = objMap.GetOrNew(obj.GetType());
                pool.Add(obj);
            }

            public void Clear()
            {
                objMap.Clear();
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

        private LocalDataStoreSlot slot;

        public TlsPool()
        {
            // AllocateDataSlot gives this TlsPool its own unnamed slot, so two TlsPool objects
            // never share per-thread data.
            slot = System.Threading.Thread.AllocateDataSlot();
        }

        public T Spawn<T>() where T : class, new()
        {
            return GetInstance().Spawn<T>();
        }

        public T SpawnIfCapable<T>() where T : class
        {
            return GetInstance().SpawnIfCapable<T>();
        }

        public object Spawn(Type t)
        {
            return GetInstance().Spawn(t);
        }

        public void Despawn(object obj)
        {
            GetInstance().Despawn(obj);
        }

        public void Clear()
        {
            GetInstance().Clear();
        }

        public Instance GetInstance()
        {
            // GetData returns null on a thread that has never stored anything, which triggers the
            // creation below.
            var ret = System.Threading.Thread.GetData(slot) as Instance;
            if (ret == null)
            {
                ret = new Instance();
                System.Threading.Thread.SetData(slot, ret);
            }
            return ret;
        }
    }
}
