using System;

namespace Melvezo
{
    public static class EnumEx
    {
        /// Whether every bit of flag is set in value (no boxing, enums of up to 64 bits).
        public static bool HasFlag<T>(T value, T flag) where T : struct, Enum
        {
            ulong f = ToUInt64(flag);
            return (ToUInt64(value) & f) == f;
        }

        /// default(T) when str names no value of T.
        public static T Parse<T>(string str, bool ignoreCase = false) where T : struct
        {
            T v;
            return Enum.TryParse(str, ignoreCase, out v) ? v : default(T);
        }

        /// The boxed value, or null when str names no value of enumType ("A, B" combines flags).
        public static object Parse(Type enumType, string str, bool ignoreCase = false)
        {
            object v;
            if (str == null || !Enum.TryParse(enumType, str, ignoreCase, out v))
                return null;
            return v;
        }

        private static ulong ToUInt64<T>(T v) where T : struct, Enum
        {
            switch (System.Runtime.CompilerServices.Unsafe.SizeOf<T>())
            {
                case 1: return System.Runtime.CompilerServices.Unsafe.As<T, byte>(ref v);
                case 2: return System.Runtime.CompilerServices.Unsafe.As<T, ushort>(ref v);
                case 4: return System.Runtime.CompilerServices.Unsafe.As<T, uint>(ref v);
                default: return System.Runtime.CompilerServices.Unsafe.As<T, ulong>(ref v);
            }
        }
    }
}
