/*
 * Small wrappers that hold a bool, int or long in a field and touch it only through Interlocked,
 * so reads and writes from several threads are atomic. Each has Get, Set and an implicit
 * conversion to the plain type. The numeric wrappers add atomic increment, decrement and add, each
 * returning the new value.
 */
using System.Threading;

namespace Melvezo
{
    /// <summary>
    /// 线程安全的bool变量
    /// </summary>
    public class SyncBool
    {
        /// <summary>
        /// The bool is kept as 1 or 0 because Interlocked works on integers.
        /// </summary>
        private int rawValue = 0;

        public SyncBool(bool value = false)
        {
            rawValue = value ? 1 : 0;
        }

        public void Set(bool value)
        {
            Interlocked.Exchange(ref rawValue, value ? 1 : 0);
        }

        public bool Get()
        {
            // Adding 0 atomically reads the current value without changing it.
            return (1 == Interlocked.Add(ref rawValue, 0));
        }

        public static implicit operator bool(SyncBool var)
        {
            return var.Get();
        }
    }
    
    /// <summary>
    /// 线程安全的int变量
    /// </summary>
    public class SyncInt
    {
        private int rawValue = 0;

        public SyncInt(int value = 0)
        {
            rawValue = value;
        }

        public void Set(int value)
        {
            Interlocked.Exchange(ref rawValue, value);
        }

        public int Get()
        {
            return Interlocked.Add(ref rawValue, 0);
        }

        public int Increase()
        {
            return Interlocked.Increment(ref rawValue);
        }

        public int Decrese()
        {
            return Interlocked.Decrement(ref rawValue);
        }

        public int Add(int value)
        {
            return Interlocked.Add(ref rawValue, value);
        }

        public static implicit operator int(SyncInt var)
        {
            return var.Get();
        }
    }
    
    /// <summary>
    /// 线程安全的long变量
    /// </summary>
    public class SyncLong
    {
        /// <summary>
        /// The Interlocked read matters most here, because a plain 64-bit read can be torn on
        /// 32-bit platforms.
        /// </summary>
        private long rawValue = 0;

        public SyncLong(long value = 0)
        {
            rawValue = value;
        }

        public void Set(long value)
        {
            Interlocked.Exchange(ref rawValue, value);
        }

        public long Get()
        {
            return Interlocked.Add(ref rawValue, 0);
        }

        public long Increase()
        {
            return Interlocked.Increment(ref rawValue);
        }

        public long Decrese()
        {
            return Interlocked.Decrement(ref rawValue);
        }

        /// <summary>
        /// The int argument is widened to long; for example, with rawValue 5, Add(-2) returns 3.
        /// </summary>
        public long Add(int value)
        {
            return Interlocked.Add(ref rawValue, value);
        }

        public static implicit operator long(SyncLong var)
        {
            return var.Get();
        }
    }
}
