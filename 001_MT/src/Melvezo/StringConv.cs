/*
 * Converts text to strings, enums, booleans and numbers using the invariant culture, so "1.5"
 * parses the same on any machine locale. Each numeric type has a throwing form built on Parse and
 * a form with a default built on the matching TryParse overload. Enums go through EnumEx.Parse,
 * and TryParseEnum treats a null result from it as no match.
 */
using System;
using System.Globalization;

namespace Melvezo
{
    /// String to value conversions, culture independent. The versions with a default give it when the text does not parse.
    public static class StringConv
    {
        /// <summary>
        /// IntPtr and UIntPtr are primitive but left out, and decimal is not primitive, so it is
        /// named here; these are the types To is meant for.
        /// </summary>
        public static bool IsSupported(Type t)
        {
            return t == typeof(string) || t.IsEnum || t == typeof(decimal)
                || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr));
        }

        /// <summary>
        /// bool is handled before Convert.ChangeType so it goes through bool.Parse; every other
        /// supported type falls to ChangeType with the invariant culture, e.g. To(typeof(float),
        /// "2.5") gives 2.5f.
        /// </summary>
        public static object To(Type t, string str)
        {
            if (t == typeof(string))
                return str;
            if (t.IsEnum)
                return EnumEx.Parse(t, str, false);
            if (t == typeof(bool))
                return ToBool(str);
            return Convert.ChangeType(str, t, CultureInfo.InvariantCulture);
        }

        public static bool ToBool(string str)
        {
            return bool.Parse(str);
        }

        /// <summary>
        /// The default comes back for null or unparseable text, e.g. ToBool("yes", false) is false,
        /// since bool.TryParse accepts only true/false in any letter case.
        /// </summary>
        public static bool ToBool(string str, bool defValue)
        {
            bool v;
            return TryParse(str, out v) ? v : defValue;
        }

        public static int ToInt(string str)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
            // thousands separator or decimal point, so "1,000" throws.
            return int.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static int ToInt(string str, int defValue)
        {
            int v;
            // Overflow also gives the default: ToInt("3000000000", 7) returns 7.
            return TryParse(str, out v) ? v : defValue;
        }

        public static long ToLong(string str)
        {
            return long.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static long ToLong(string str, long defValue)
        {
            long v;
            return TryParse(str, out v) ? v : defValue;
        }

        public static float ToFloat(string str)
        {
            // NumberStyles.Float allows a decimal point and an exponent but no thousands
            // separator, so "1.5" parses while "1,5" throws.
            return float.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static float ToFloat(string str, float defValue)
        {
            float v;
            return TryParse(str, out v) ? v : defValue;
        }

        public static double ToDouble(string str)
        {
            return double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(string str, double defValue)
        {
            double v;
            return TryParse(str, out v) ? v : defValue;
        }

        /// default(T) when str names no value of T.
        public static T ToEnum<T>(string str, bool ignoreCase = false)
        {
            return ToEnum(str, default(T), ignoreCase);
        }

        public static T ToEnum<T>(string str, T defValue, bool ignoreCase)
        {
            T v;
            return TryParseEnum(str, out v, ignoreCase) ? v : defValue;
        }

        public static bool TryParseEnum<T>(string str, out T v, bool ignoreCase = false)
        {
            object o = EnumEx.Parse(typeof(T), str, ignoreCase);
            // When EnumEx.Parse gives null, v becomes default(T), the enum's zero value, and false
            // is returned.
            v = (o != null) ? (T)o : default(T);
            return o != null;
        }

        public static bool TryParse(string str, out bool v)
        {
            return bool.TryParse(str, out v);
        }

        public static bool TryParse(string str, out int v)
        {
            return int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        public static bool TryParse(string str, out long v)
        {
            return long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        public static bool TryParse(string str, out float v)
        {
            return float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        public static bool TryParse(string str, out double v)
        {
            return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }
    }
}
