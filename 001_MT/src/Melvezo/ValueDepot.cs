/*
 * Holds one current value: either a reference in refValue, or a struct in a Boxing<T> holder kept
 * for that struct type. The type field records the type last stored. A holder is created once per
 * struct type and reused, so storing a struct of that type again only overwrites its Value. Set<T>
 * and Get<T> choose the value or reference path from typeof(T).IsValueType; SetValue and GetValue
 * are the struct-only forms.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 提供一个存放一个值或引用的容器
    /// </summary>
    public class ValueDepot
    {
        /// <summary>
        /// Holders are never removed, so an older struct value stays in its holder after a
        /// different type is stored.
        /// </summary>
        private Dictionary<Type, object> typeToBoxing = new Dictionary<Type, object>();
        /// <summary>
        /// typeof(void) marks an empty depot, or a null passed to the non-generic SetReference.
        /// </summary>
        private Type type = typeof (void);
        private object refValue = null;

        public Type GetCurrentType()
        {
            return type;
        }
        
        /// <summary>
        /// 设置引用
        /// </summary>
        public void SetReference(object obj)
        {
            // null gives type void; otherwise type is the runtime type, so
            // SetReference((object)"a") records string.
            if (null == obj)
            {
                type = typeof (void);
                refValue = null;
            }
            else
            {
                refValue = obj;
                type = obj.GetType();
            }
        }
        
        /// <summary>
        /// 设置引用
        /// </summary>
        public void SetReference<T>(T obj) where T : class
        {
            // Records the static type T even when obj is null: SetReference<string>(null) leaves
            // type string, while the object overload would record void.
            this.type = typeof(T);
            refValue = obj;
        }

        /// <summary>
        /// 获取引用
        /// </summary>
        public object GetReference()
        {
            return refValue;
        }
        
        /// <summary>
        /// 获取引用
        /// </summary>
        public T GetReference<T>() where T : class
        {
            return refValue as T;
        }

        /// <summary>
        /// 设置值
        /// </summary>
        public void SetValue<T>(T value) where T : struct
        {
            var valueType = typeof(T);
            var boxing = typeToBoxing.GetOrDefault(valueType);
            if (null == boxing)
            {
                boxing = new Boxing<T>();
                typeToBoxing.Add(valueType, boxing);
            }

            var typedBoxing = boxing as Boxing<T>; 
            typedBoxing.Value = value;
            // Storing a struct leaves refValue as it was; only type changes.
            this.type = valueType;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <exception cref="Exception">已存的值类型与此次获取的值类型不匹配会导致抛异常。</exception>
        public T GetValue<T>() where T : struct
        {
            var that = typeToBoxing.GetOrDefault(typeof(T));
            // Both checks are needed. After SetValue(5) and then SetValue(1.5f), the int holder
            // still exists but type is float, so GetValue<int> throws.
            if (null == that || this.type != typeof(T)) throw new Exception("Type mismatch. Expected " + typeof(T).FullName + " but " + this.type.FullName);

            var typedBoxing = that as Boxing<T>;
            return typedBoxing.Value; 
        }

        /// <summary>
        /// 设置。无论是值还是引用类型，都支持设置。
        /// </summary>
        public void Set<T>(T value)
        {
            var valueType = typeof(T);
            
            // 如果它是值类型
            if (valueType.IsValueType)
            {
                var boxing = typeToBoxing.GetOrDefault(valueType);
                if (null == boxing)
                {
                    boxing = new Boxing<T>();
                    typeToBoxing.Add(valueType, boxing);
                }

                var typedBoxing = boxing as Boxing<T>;
                typedBoxing.Value = value;
                this.type = valueType;
            }
            else // 否则
            {
                SetReference(value);
            }
        }

        /// <summary>
        /// 获取。无论是值还是引用类型，都支持获取。
        /// </summary>
        public T Get<T>()
        {
            var valueType = typeof(T);

            // 如果它是值类型
            if (valueType.IsValueType)
            {
                // Only the holder's existence is checked here, not type, so Get<int>() returns the
                // last int stored even if another type was stored after it.
                var that = typeToBoxing.GetOrDefault(valueType);
                if (null == that) throw new Exception("Type mismatch. Expected " + typeof(T).FullName + " but " + this.type.FullName);

                var typedBoxing = that as Boxing<T>;
                return typedBoxing.Value;
            }
            else // 否则
            {
                // A direct cast: a null refValue yields null for a class T, and a refValue of an
                // unrelated type throws InvalidCastException.
                return (T)refValue;
            }
        }
    }
}
