/*
 * Reads a Guid from a string token in the hyphenated "D" form and advances the reader only on
 * success. Any other token or text leaves the reader where it is and yields defValue.
 */
using Newtonsoft.Json;
using System;


namespace Melvezo
{
    public static partial class JsonReaderExtMethod
    {
        public static bool TryValue(this JsonReader r, out Guid v, Guid defValue = default(Guid))
        {
            switch (r.TokenType)
            {
                case JsonToken.String:
                    if (TryConvertGuid(r.Value as string, out v))
                    {
                        r.Read();
                        return true;
                    }
                    break;
            }
            v = defValue;
            return false;
        }

        /// Guid written the usual way (32 hex digits with hyphens).
        private static bool TryConvertGuid(string s, out Guid g)
        {
            // Other layouts, such as braces or 32 bare digits, fail here.
            return Guid.TryParseExact(s, "D", out g);
        }
    }
}
