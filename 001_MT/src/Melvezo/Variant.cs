/*
 * Holds one value of a small set of kinds (bool, int, float, string or an enum) and converts it on
 * demand. Type records which kind was stored and picks the backing field that each property reads
 * or writes. The plain properties convert loosely and fall back to defaults, while the N-prefixed
 * ones return null when no faithful conversion exists. Set uses those nullable forms to write into
 * a field or property found by reflection, and reports failure rather than storing a guess.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// 类似Javascript的var，是一个可以存储任意类型的变量
    /// </summary>
    public class Variant
    {
        /// <summary>
        /// Type is fixed at construction; the setters below convert an assigned value into the
        /// existing kind rather than changing Type.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Only the field matching Type carries the value; the others keep their initial defaults.
        /// </summary>
        private bool boolValue = false;
        private int intValue = 0;
        private float floatValue = 0;
        private string stringValue = null;
        /// <summary>
        /// Kept as object because the enum type is known only at run time.
        /// </summary>
        private object enumValue = null;

        public Variant(bool boolValue_)
        {
            Type = typeof(bool);
            boolValue = boolValue_;
        }

        public Variant(int intValue_)
        {
            Type = typeof(int);
            intValue = intValue_;
        }

        public Variant(float floatValue_)
        {
            Type = typeof(float);
            floatValue = floatValue_;
        }

        public Variant(string stringValue_)
        {
            Type = typeof (string);
            stringValue = stringValue_;
        }

        /// <summary>
        /// The caller supplies the type; Create passes the value's own GetType().
        /// </summary>
        public Variant(Type type, object enumValue_)
        {
            Type = type;
            enumValue = enumValue_;
        }

        public bool IsEnum { get { return Type.IsEnum; } }

        public bool BoolValue
        {
            get
            {
                if (typeof(bool) == Type)
                    return boolValue;
                if (typeof (int) == Type)
                    return intValue != 0;
                if (typeof(float) == Type)
                    return floatValue != 0f;
                if (typeof(string) == Type)
                    return stringValue.IsBoolTrueString();

                // Enum Variants read as false.
                return false;
            }

            set
            {
                // The value is converted into the stored kind: true becomes true, 1, 1f or "True".
                // On an enum Variant, assigning any bool sets enumValue to null.
                if (typeof(bool) == Type)
                    boolValue = value;
                else if (typeof(int) == Type)
                    intValue = value ? 1 : 0;
                else if (typeof(float) == Type)
                    floatValue = value ? 1 : 0;
                else if (typeof(string) == Type)
                    stringValue = value ? "True" : "False";
                else
                    enumValue = null;
            }
        }

        public bool? NBoolValue
        {
            get
            {
                if (typeof(bool) == Type)
                    return boolValue;

                // Only strings that pass IsBoolString count; int and float give null here, even
                // though BoolValue converts them.
                if (typeof(string) == Type)
                    if (stringValue.IsBoolString())
                        return stringValue.IsBoolTrueString();

                return null;
            }
        }

        public bool IsFormalBool { get { return NBoolValue != null; } }

        public int IntValue
        {
            get
            {
                if (typeof(int) == Type)
                    return intValue;
                if (typeof(bool)== Type)
                    return boolValue ? 1 : 0;
                // The cast truncates toward zero: 2.7f gives 2 and -2.7f gives -2.
                if (typeof(float) == Type)
                    return (int)floatValue;
                if (typeof(string) == Type)
                    return stringValue.ToInt();

                // Reached for enum Variants, where enumValue is cast to int.
                return (int)enumValue;
            }

            set
            {
                // For an enum Variant, Enum.ToObject turns the number into a boxed value of Type;
                // 3 becomes the enum value 3, whether or not a member has that value.
                if (typeof(int) == Type)
                    intValue = value;
                else if (typeof(bool) == Type)
                    boolValue = (0 != value);
                else if (typeof(float) == Type)
                    floatValue = value;
                else if (typeof(string) == Type)
                    stringValue = value.ToString();
                else
                    enumValue = Enum.ToObject(Type, value);
            }
        }

        public int? NIntValue
        {
            get
            {
                if (typeof(int) == Type)
                    return intValue;
                // A float is accepted by truncation, so IsFormalInt is true for 2.7f; a bool gives
                // null.
                if (typeof(float) == Type)
                    return (int)floatValue;

                if (typeof (string) == Type)
                {
                    int nValue;
                    // Text such as "1.5" fails int.TryParse and gives null, so Set leaves an int
                    // member unchanged.
                    if (int.TryParse(stringValue, out nValue))
                        return nValue;
                }

                return null;
            }
        }

        public bool IsFormalInt { get { return NIntValue != null; } }

        public float FloatValue
        {
            get
            {
                if (typeof(float) == Type)
                    return floatValue;
                if (typeof(bool) == Type)
                    return boolValue ? 1 : 0;
                if (typeof(int) == Type)
                    return intValue;
                if (typeof(string) == Type)
                    return stringValue.ToFloat();

                // Enum Variants read as 0 here, unlike in IntValue.
                return 0;
            }

            set
            {
                // An int Variant stores (int)value, so assigning 2.9f stores 2.
                if (typeof(float) == Type)
                    floatValue = value;
                else if (typeof(bool) == Type)
                    boolValue = (0 != value);
                else if (typeof(int) == Type)
                    intValue = (int)value;
                else if (typeof(string) == Type)
                    stringValue = value.ToString();
                else
                    enumValue = null;
            }
        }

        public float? NFloatValue
        {
            get
            {
                // Every int converts, so IsFormalFloat holds for any int Variant; bool and enum
                // Variants give null.
                if (typeof(int) == Type)
                    return Convert.ToSingle(intValue);

                if (typeof(float) == Type)
                    return floatValue;

                if (typeof(string) == Type)
                {
                    float fValue;
                    // float.TryParse with no culture argument uses the current culture's number
                    // format.
                    if (float.TryParse(stringValue, out fValue))
                        return fValue;
                }

                return null;
            }
        }

        public bool IsFormalFloat { get { return NFloatValue != null; } }

        public string StringValue
        {
            get
            {
                if (typeof(string) == Type)
                    return stringValue;
                if (typeof(bool) == Type)
                    return boolValue ? "True" : "False";
                if (typeof(int) == Type)
                    return intValue.ToString();
                if (typeof(float) == Type)
                    return floatValue.ToString();
                // Any other kind returns enumValue's ToString.
                return enumValue.ToString();
            }

            set
            {
                // Text is parsed with IsBoolTrueString, ToInt or ToFloat to fit the stored kind;
                // an enum Variant parses it with EnumEx.Parse for Type.
                if (typeof(string) == Type)
                    stringValue = value;
                else if (typeof(bool) == Type)
                    boolValue = value.IsBoolTrueString();
                else if (typeof(int) == Type)
                    intValue = value.ToInt();
                else if (typeof(float) == Type)
                    floatValue = value.ToFloat();
                else
                    enumValue = EnumEx.Parse(Type, value);
            }
        }

        /// <summary>
        /// Reads give null for non-enum Variants. Writes to a non-enum Variant convert the value:
        /// bool and float reset to false and 0, int takes (int)value, and any other kind takes
        /// value.ToString().
        /// </summary>
        public object EnumValue { get { return IsEnum ? enumValue : null; } set
        {
            if (IsEnum)
                enumValue = value;
            else if (typeof(bool) == Type)
                boolValue = false;
            else if (typeof(int) == Type)
                intValue = (int) value;
            else if (typeof(float) == Type)
                floatValue = 0;
            else
                stringValue = value.ToString();
        } }

        public bool IsFormalEnum { get { return IsEnum; } }

        /// <summary>
        /// Dispatches on the runtime type of the boxed argument; a double or long is rejected with
        /// an exception rather than converted. A null argument matches none of the is tests and
        /// throws at GetType.
        /// </summary>
        public static Variant Create(object objValue)
        {
            if (objValue is bool)
                return new Variant((bool) objValue);
            if (objValue is int)
                return new Variant((int) objValue);
            if (objValue is float)
                return new Variant((float) objValue);
            if (objValue is string)
                return new Variant((string) objValue);
            if (objValue.GetType().IsEnum)
                return new Variant(objValue.GetType(), objValue);

            throw new Exception("UnsupportedType: " + objValue.GetType().Name);
        }

        /// <summary>
        /// Accepts the same kinds as Create, so a caller can test a member type before building a
        /// Variant for it.
        /// </summary>
        public static bool IsSupported(Type type)
        {
            if (typeof (bool) == type) return true;
            if (typeof (int) == type) return true;
            if (typeof (float) == type) return true;
            if (typeof (string) == type) return true;
            if (type.IsEnum) return true;

            return false;
        }

        /// <summary>
        /// Produces a value of enumType: the stored enum when the types match, an int mapped
        /// through Enum.ToObject, null for bool and float, and otherwise stringValue parsed with
        /// EnumEx.Parse.
        /// </summary>
        public object GetEnumValue(Type enumType)
        {
            if (IsEnum && enumType == Type)
                return enumValue;

            if (typeof(int) == Type)
                return Enum.ToObject(enumType, intValue);

            if (typeof(bool) == Type || typeof(float) == Type)
                return null; 

            return EnumEx.Parse(enumType, stringValue);
        }

        /// <summary>
        /// Writes this Variant into the field or property memberInfo on obj, converted to the
        /// member's type. It returns false and writes nothing when the member type is unsupported
        /// or no formal conversion exists. For example, Variant("12") sets an int member to 12 and
        /// returns true, while Variant(true) aimed at an int member returns false, because
        /// NIntValue is null for bools.
        /// </summary>
        public bool Set(object obj, MemberInfo memberInfo)
        {
            var type = memberInfo.GetFieldOrPropertyType();

            if (null == type) return false;

            if (typeof(bool) == type)
            {
                var nValue = NBoolValue;
                if (null == nValue) return false;
                memberInfo.SetValue(obj, nValue.Value);
            }
            else if (typeof(int) == type)
            {
                var nValue = NIntValue;
                if (null == nValue) return false;
                memberInfo.SetValue(obj, nValue.Value);
            }
            else if (typeof(float) == type)
            {
                var nValue = NFloatValue;
                if (null == nValue) return false;
                memberInfo.SetValue(obj, nValue.Value);
            }
            else if (typeof(string) == type)
            {
                // Strings are always written, using the loose StringValue conversion.
                memberInfo.SetValue(obj, StringValue);
            }
            else if (type.IsEnum)
            {
                var enumValue = GetEnumValue(type);
                if (null == enumValue) return false;
                memberInfo.SetValue(obj, enumValue);
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
