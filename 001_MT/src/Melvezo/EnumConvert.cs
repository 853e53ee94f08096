/*
 * Static front for EnumAid. Each call fetches the calling thread's own EnumAid from a thread-local
 * slot, so every thread keeps a separate cache and no locking is needed.
 */
namespace Melvezo
{
    /// <summary>
    /// 提供具有缓存机制的转换功能
    /// </summary>
    public class EnumConvert
    {
        /// <summary>
        /// Unboxing值作为object返回，
        /// 与ToString系列成员所返回的Boxing值都是由内部缓存及共享的。
        /// </summary>
        public static object ToBoxed<T>(T value) where T : struct
        {
            EnumAid aid = GetAid();
            return aid.ToBoxed(value);
        }

        /// <summary>
        /// 与ToBoxed系列成员所返回的Boxing值都是由内部缓存及共享的。
        /// </summary>
        public static object ToString<T>(T value) where T : struct
        {
            EnumAid aid = GetAid();
            return aid.ToString(value);
        }

        private static EnumAid GetAid()
        {
            // GetOrNew builds an EnumAid the first time a thread asks for one.
            return cacheSlot.GetOrNew<EnumAid>();
        }

        /// <summary>
        /// Enum助手对象槽
        /// </summary>
        private static TlsSlot<EnumAid> cacheSlot = new TlsSlot<EnumAid>();
    }
}
