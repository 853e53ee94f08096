/*
 * Caches one boxed copy and one ToString text for each enum type and numeric value, so repeated
 * calls return the same object and string instead of boxing and formatting again. Both public
 * methods go through GetValueInfo, which builds an entry the first time a value is seen. The
 * dictionaries are not locked, so an instance should stay on one thread; EnumConvert gives each
 * thread its own instance.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 具有缓存机制的Enum助手类
    /// </summary>
    public class EnumAid
    {
        /// <summary>
        /// Cached pair for one enum value, the boxed value and its string form, both created once
        /// in GetValueInfo.
        /// </summary>
        class ValueInfo
        {
            public object Boxed;
            public string String;
        }

        /// <summary>
        /// The outer key is the enum type and the inner key is the value as an int from
        /// Enum32ToInt. Inner maps are added the first time a type is used.
        /// </summary>
        private Dictionary<Type, Dictionary<int, ValueInfo>> typeMap = new Dictionary<Type, Dictionary<int, ValueInfo>>();

        /// <summary>
        /// Unboxing值作为object返回，
        /// 与ToString系列成员所返回的Boxing值都是由内部缓存及共享的。
        /// </summary>
        public object ToBoxed<T>(T value) where T : struct
        {
            var valueInfo = GetValueInfo(value);

            return valueInfo.Boxed;
        }

        /// <summary>
        /// 与ToBoxed系列成员所返回的Boxing值都是由内部缓存及共享的。
        /// </summary>
        public object ToString<T>(T value) where T : struct
        {
            var valueInfo = GetValueInfo(value);

            return valueInfo.String;
        }

        private ValueInfo GetValueInfo<T>(T value) where T : struct
        {
            var type = typeof(T);
            var valueMap = typeMap.GetOrDefault(type);

            if (null == valueMap)
            {
                valueMap = new Dictionary<int, ValueInfo>();
                typeMap.Add(type, valueMap);
            }

            // Two enum types can map a value to the same int and stay separate, because each type
            // has its own inner map.
            int key = value.Enum32ToInt();
            ValueInfo valueInfo = valueMap.GetOrDefault(key);

            if (null == valueInfo)
            {
                valueInfo = new ValueInfo();
                valueInfo.Boxed = value;
                valueInfo.String = value.ToString();
                valueMap.Add(key, valueInfo);
            }

            return valueInfo;
        }
    }
}
