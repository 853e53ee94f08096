/*
 * Stores one T per thread in a data slot allocated for this object. Get returns the calling
 * thread's value or null, Set replaces it, and GetOrNew fills an empty slot with a new TSame.
 */
using System;

namespace Melvezo
{
    /// <summary>
    /// 为每一个线程提供一个静态类型的变量存储 
    /// </summary>
    public class TlsSlot<T>
        where T : class
    {
        private LocalDataStoreSlot slot;

        public TlsSlot()
        {
            slot = System.Threading.Thread.AllocateDataSlot();
        }

        /// <summary>
        /// 获取对象，如果此线程对象为空，则返回空
        /// </summary>
        public T Get()
        {
            return System.Threading.Thread.GetData(slot) as T;
        }

        /// <summary>
        /// 获取对象，如果此线程对象为空，则创建并返回一个新的对象
        /// </summary>
        public T GetOrNew<TSame>() where TSame : new()
        {
            var data = Get();
            if (data == null)
            {
                // If TSame is not a T, the as cast gives null, so null is stored and null is
                // returned.
                data = new TSame() as T;
                Set(data);
            }
            return data;
        }

        /// <summary>
        /// 设置对象
        /// </summary>
        public void Set(T data)
        {
            System.Threading.Thread.SetData(slot, data);
        }

        public static implicit operator T(TlsSlot<T> slot)
        {
            return slot.Get();
        }
    }
}
