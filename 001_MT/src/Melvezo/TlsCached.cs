/*
 * Wraps a TlsSlot<T> and keeps the last value read or written in Cached, so later Get calls skip
 * the thread slot. Set writes to both places, while Flush clears only Cached, so the next Get
 * reads the slot again. Cached is an ordinary instance field and is not kept per thread.
 */
namespace Melvezo
{
    /// <summary>
    /// 为每一个线程提供一个静态类型的变量缓存 
    /// </summary>
    public class TlsCached<T>
         where T : class, new()
    {
        public T Cached;

        private TlsSlot<T> slot;
        public TlsCached(TlsSlot<T> slot_)
        {
            slot = slot_;
        }

        /// <summary>
        /// 获取对象，如果此线程对象为空，则返回空
        /// </summary>
        public T Get()
        {
            // A null slot result leaves Cached null, so the slot is read again on the next call.
            return Cached ?? (Cached = slot.Get());
        }

        /// <summary>
        /// 设置对象
        /// </summary>
        public void Set(T v)
        {
            Cached = v;
            slot.Set(v);
        }

        /// <summary>
        /// 获取对象，如果此线程对象为空，则创建一个新的对象
        /// </summary>
        public T GetOrNew()
        {
            var data = Get();
            if (data == null)
            {
                data = new T();
                Set(data);
            }
            return data;
        }

        /// <summary>
        /// 清空对象
        /// </summary>
        public void Flush()
        {
            Cached = null;
        }

        public static implicit operator T(TlsCached<T> tls)
        {
            return tls.Get();
        }
    }
}
