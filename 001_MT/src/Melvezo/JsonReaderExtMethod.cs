/*
 * Extension methods that let hand-written code pull typed data from a Newtonsoft JsonReader one
 * token at a time, in document order. The low-level steps check the current TokenType, call Read
 * only on a match, and otherwise leave the reader where it was. Navigation helpers use the
 * reader's Depth to skip unwanted values or to climb out of a container. Value readers build on
 * those steps, and property readers pair an exact name match with a value read. Composite readers
 * for collections, Key/Value entry arrays, point and rect objects and Unity vectors chain property
 * readers with &&, and unwind through UpTo when the chain fails. The only state shared between
 * calls is the reader's position, so callers must ask for members in the order they appear; Try
 * forms return false with a default, and plain forms throw an Exception that carries position,
 * JSON path, expected token and actual token.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
    public static partial class JsonReaderExtMethod
    {
        /// <summary>
        /// Consumes the current token only when it opens an object, which leaves the reader on the
        /// object's first property name, or on its EndObject when the object is empty. On any other
        /// token nothing moves and false is returned, so this can sit in an &amp;&amp; chain
        /// without consuming input on a mismatch.
        /// </summary>
        public static bool TryStartObject(this JsonReader r)
        {
            if (r.TokenType == JsonToken.StartObject)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stepping past EndObject moves the reader to the next sibling of the closed object: the
        /// next property, the next array element, or the closing token of the enclosing container.
        /// </summary>
        public static bool TryEndObject(this JsonReader r)
        {
            if (r.TokenType == JsonToken.EndObject)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict form of TryStartObject that returns the reader so calls can be chained, e.g.
        /// r.StartObject().PropertyName("a"). On a mismatch the message gives line and column when
        /// known, the JSON path, StartObject as the expected token, and the token actually found.
        /// </summary>
        public static JsonReader StartObject(this JsonReader r)
        {
            if (TryStartObject(r))
                return r;
            // ThrowUnexpectedToken always throws. This return exists only because the compiler
            // cannot see that the call never comes back.
            ThrowUnexpectedToken(r, JsonToken.StartObject);
            return r;
        }

        /// <summary>
        /// Throws unless EndObject is current, so a caller that reads only some of an object's
        /// members must drop or skip the rest before calling this.
        /// </summary>
        public static void EndObject(this JsonReader r)
        {
            if (TryEndObject(r))
                return;
            ThrowUnexpectedToken(r, JsonToken.EndObject);
        }

        /// <summary>
        /// Moves forward, passing any nested objects and arrays, to the EndObject of the object the
        /// reader is inside, or of the current one if already on an EndObject, and steps past it.
        /// Example: standing on "b" in {"a":{"x":1},"b":2,"c":3}, it passes "b", 2, "c" and 3, then
        /// steps over the final brace. It throws if the input ends first.
        /// </summary>
        public static void ScanEndObject(this JsonReader r)
        {
            SkipToToken(r, JsonToken.EndObject);
        }

        /// <summary>
        /// Depth-based way to leave the current object. It reads to the first token one level above
        /// the current depth, which is the enclosing container's end, and steps past that token
        /// only if it is an EndObject.
        /// </summary>
        public static void UpToEndObject(this JsonReader r)
        {
            UpTo(r, JsonToken.EndObject);
        }

        /// <summary>
        /// Requires the named property to be next with an object as its value, and leaves the
        /// reader on that object's first member. Either mismatch throws.
        /// </summary>
        public static void StartObjectProperty(this JsonReader r, string key)
        {
            r.PropertyName(key);
            r.StartObject();
        }

        /// <summary>
        /// Returns true only when the named property is next and its value is an object, which is
        /// then entered. False covers two cases the caller cannot tell apart: the name did not
        /// match and nothing was consumed, or the name matched but the value was of another kind
        /// and has been read past, leaving the reader on the following member.
        /// </summary>
        public static bool TryStartObjectProperty(this JsonReader r, string key)
        {
            if (!r.TryPropertyName(key))
                return false;
            switch (r.TokenType)
            {
                case JsonToken.StartObject:
                    r.Read();
                    return true;

                // Each of these values is a single token, so one Read discards it.
                case JsonToken.Float:
                case JsonToken.Integer:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.String:
                case JsonToken.Bytes:
                case JsonToken.Null:
                case JsonToken.Undefined:
                    r.Read();
                    return default;

                // For an array value, steps inside and, unless the array is empty, climbs to its
                // closing EndArray and past it, so the whole array is discarded. Example: for
                // "k":[1,[2]] the reader ends after the outer ], because the inner ] sits one
                // level deeper than the target.
                case JsonToken.StartArray:
                    r.Read();
                    if (!r.TryEndArray())
                        r.UpToEndArray();
                    return default;

                // In well-formed input a value token always follows a property name, so none of
                // these can appear here. The exception marks a reader found in a state the method
                // does not handle.
                case JsonToken.EndConstructor:
                case JsonToken.EndObject:
                case JsonToken.EndArray:
                case JsonToken.PropertyName:
                    throw new Exception("Unreachable");

                // Other tokens, such as comments or constructor tokens, are left unread and
                // reported as a missing object.
                default:
                    return default;
            }
        }

        /// <summary>
        /// On success the reader is on the first element, or on EndArray when the array is empty.
        /// Callers usually test TryEndArray next to tell the two apart.
        /// </summary>
        public static bool TryStartArray(this JsonReader r)
        {
            if (r.TokenType == JsonToken.StartArray)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stepping past EndArray moves the reader to the array's next sibling: the next property,
        /// the next outer element, or the end of the enclosing container.
        /// </summary>
        public static bool TryEndArray(this JsonReader r)
        {
            if (r.TokenType == JsonToken.EndArray)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict form. The thrown message names StartArray as the expected token.
        /// </summary>
        public static void StartArray(this JsonReader r)
        {
            if (TryStartArray(r))
                return;
            ThrowUnexpectedToken(r, JsonToken.StartArray);
        }

        public static void EndArray(this JsonReader r)
        {
            if (TryEndArray(r))
                return;
            ThrowUnexpectedToken(r, JsonToken.EndArray);
        }

        /// <summary>
        /// Same scan as ScanEndObject, but for the ] of the array being read. Nested arrays are
        /// passed because their EndArray tokens sit at a greater Depth than the target.
        /// </summary>
        public static void ScanEndArray(this JsonReader r)
        {
            SkipToToken(r, JsonToken.EndArray);
        }

        /// <summary>
        /// Used after entering an array to drop its remaining elements. The target depth is one
        /// below the current element's depth, which is the depth of the array's own EndArray.
        /// </summary>
        public static void UpToEndArray(this JsonReader r)
        {
            UpTo(r, JsonToken.EndArray);
        }

        /// <summary>
        /// Requires the named property next with an array value, and leaves the reader on the first
        /// element or on the EndArray of an empty array.
        /// </summary>
        public static void StartArrayProperty(this JsonReader r, string key)
        {
            r.PropertyName(key);
            r.StartArray();
        }

        /// <summary>
        /// Array twin of TryStartObjectProperty. It returns true only for an array value, which is
        /// entered. A present value of any other kind is consumed and false is returned, so the
        /// reader is on the next member either way.
        /// </summary>
        public static bool TryStartArrayProperty(this JsonReader r, string key)
        {
            if (!r.TryPropertyName(key))
                return false;
            switch (r.TokenType)
            {
                case JsonToken.StartArray:
                    r.Read();
                    return true;

                case JsonToken.Float:
                case JsonToken.Integer:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.String:
                case JsonToken.Bytes:
                case JsonToken.Null:
                case JsonToken.Undefined:
                    r.Read();
                    return default;

                // An object value is discarded whole: the reader steps in, and unless the object
                // is empty it climbs to the object's EndObject and past it.
                case JsonToken.StartObject:
                    r.Read();
                    if (!r.TryEndObject())
                        r.UpToEndObject();
                    return default;

                case JsonToken.EndConstructor:
                case JsonToken.EndObject:
                case JsonToken.EndArray:
                case JsonToken.PropertyName:
                    throw new Exception("Unreachable");

                default:
                    return default;
            }
        }

        /// <summary>
        /// Accepts either closing token, for callers that close a container without tracking
        /// whether it is an object or an array.
        /// </summary>
        public static bool TryEnd(this JsonReader r)
        {
            if (r.TokenType == JsonToken.EndObject || r.TokenType == JsonToken.EndArray)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict form. The message lists both end tokens as expected.
        /// </summary>
        public static void End(this JsonReader r)
        {
            if (TryEnd(r))
                return;

            throw new Exception(string.Format("{0}, Path: {1}, Expected: EndObject/EndArray, but {2}, ", GetLineInfo(r), r.Path, r.TokenType));
        }

        /// <summary>
        /// Skips the rest of the container the reader stands in. UpTo with Depth - 1 reads to the
        /// first token at or above that level and steps past it if it is an end token. Example: on
        /// "y" inside the inner object of {"p":{"x":1,"y":2},"q":3}, Depth is 2, so the reader
        /// stops on the inner } at depth 1 and ends on "q".
        /// </summary>
        public static void UpToEnd(this JsonReader r)
        {
            UpTo(r, r.Depth - 1);
        }

        /// <summary>
        /// Reads whatever property name is current, returns it in key, and moves the reader onto
        /// that property's value. On any other token key is null and the reader does not move.
        /// </summary>
        public static bool TryPropertyName(this JsonReader r, out string key)
        {
            if (r.TokenType == JsonToken.PropertyName)
            {
                key = r.Value as string;
                r.Read();
                return true;
            }
            key = default;
            return false;
        }

        /// <summary>
        /// Strict form. It throws unless a property name is current, whatever its text.
        /// </summary>
        public static void PropertyName(this JsonReader r, out string key)
        {
            if (TryPropertyName(r, out key))
                return;
            ThrowUnexpectedToken(r, JsonToken.PropertyName);
        }

        /// <summary>
        /// Matches only the exact name, using ordinal string equality. It consumes the name, so the
        /// reader then stands on the value, which the caller must read or drop to stay in step.
        /// </summary>
        public static bool TryPropertyName(this JsonReader r, string key)
        {
            if (IsPropertyName(r, key))
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Strict, chainable form. The error reports the key that was expected, together with path
        /// and position.
        /// </summary>
        public static JsonReader PropertyName(this JsonReader r, string key)
        {
            if (TryPropertyName(r, key))
                return r;
            ThrowNoSuchProperty(r, key);
            return r;
        }

        /// <summary>
        /// Supports a renamed member. The old name is tried first; if it is not next, the new name
        /// is required, so input with either name is accepted, but one of the two must be the next
        /// token or this throws.
        /// </summary>
        public static void PropertyName(this JsonReader r, string oldKey, string newKey)
        {
            if (!TryPropertyName(r, oldKey))
                PropertyName(r, newKey);
        }

        /// <summary>
        /// Tests for a specific name without consuming anything; the reader does not move whatever
        /// the result.
        /// </summary>
        public static bool CheckPropertyName(this JsonReader r, string key)
        {
            return r.TokenType == JsonToken.PropertyName && r.Value.Equals(key);
        }

        /// <summary>
        /// Searches forward within the current object, passing other members and their values until
        /// the named property is found at the starting depth, then consumes its name. It returns
        /// false when the key does not occur before the object's EndObject, and leaves the reader
        /// on that EndObject. Members already passed cannot be revisited.
        /// </summary>
        public static bool ScanPropertyName(this JsonReader r, string key)
        {
            if (!AdvanceToPropertyName(r, key))
                return default;

            r.PropertyName(key);
            return true;
        }

        /// <summary>
        /// Discards one complete value. A scalar takes a single Read. For a container, the start
        /// token's Depth is recorded and tokens are read while they are deeper, so the loop stops
        /// on the matching end token, which has that same depth; the final Read steps past it. Any
        /// other token, including property names and end tokens, is left where it is.
        /// </summary>
        public static void DropValue(this JsonReader r)
        {
            switch (r.TokenType)
            {
                case JsonToken.Float:
                case JsonToken.Integer:
                case JsonToken.Boolean:
                case JsonToken.String:
                case JsonToken.Null:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    r.Read();
                    return;

                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    // Example: for [1,{"a":2}] starting at depth d, the tokens 1, {, "a", 2 and }
                    // are all deeper than d, so the loop stops on the closing ] at depth d.
                    int depth = r.Depth;
                    while (r.Read() && depth < r.Depth) ;
                    r.Read();
                    return;
            }
        }

        /// <summary>
        /// Drops the property and its value only when the given name is next; otherwise the reader
        /// does not move.
        /// </summary>
        public static void DropProperty(this JsonReader r, string key)
        {
            if (TryPropertyName(r, key))
            {
                r.DropValue();
            }
        }

        #region private method
        /// <summary>
        /// The &amp;&amp; keeps Value from being touched on other tokens. On a PropertyName token
        /// Value holds a string, so Equals compares the text ordinally.
        /// </summary>
        private static bool IsPropertyName(this JsonReader r, string key)
        {
            return r.TokenType == JsonToken.PropertyName && r.Value.Equals(key);
        }

        /// <summary>
        /// Reads to the first token one level shallower than the current one, which is the closing
        /// token of the container the reader is in. The depth test comes before Read, so a reader
        /// already at that level does not move. The closing token is consumed only if it is the
        /// requested kind. Example: on 1 in the root array [1,2,3], Depth is 1 and the target is 0,
        /// so the loop stops on ] and steps past it.
        /// </summary>
        private static void UpTo(this JsonReader r, JsonToken token)
        {
            // At depth 0 there is no enclosing container to climb to, so the request is treated as
            // an error.
            if (r.Depth == 0)
                ThrowUpToFailed(r, token);

            int depth = r.Depth - 1;
            while (depth != r.Depth && r.Read()) ;

            if (r.TokenType == token)
                r.Read();
        }

        /// <summary>
        /// Unwinds the reader to a depth the caller recorded earlier, which is how the composite
        /// readers recover after a partial read. If the reader is already above that depth it stays
        /// put; at that depth it only steps past an end token. When deeper, it reads until the
        /// depth is reached and steps past the end token found there. Example: with depth 1
        /// recorded at a property name and the reader at depth 3 inside the value, it stops on the
        /// value's outermost closing token.
        /// </summary>
        private static void UpTo(this JsonReader r, int depth)
        {
            if(r.Depth < depth)
                return;
            if (r.Depth == depth)
            {
                SkipEndToken(r);
                return;
            }
            while(r.Read() && depth < r.Depth);
            SkipEndToken(r);
        }

        /// <summary>
        /// Steps over one closing token so the reader lands on the next sibling. Any other token is
        /// left alone, which keeps UpTo from swallowing a following property.
        /// </summary>
        private static void SkipEndToken(this JsonReader r)
        {
            if (r.TokenType == JsonToken.EndObject || r.TokenType == JsonToken.EndArray)
                r.Read();
        }

        /// <summary>
        /// The target depth is the token's own depth when the reader already stands on the wanted
        /// end token, and otherwise one level up, the container the reader is inside. End tokens of
        /// nested containers of the same kind are passed because they are deeper. The position is
        /// captured before scanning, so a failure reports where the scan began.
        /// </summary>
        private static void SkipToToken(this JsonReader r, JsonToken token)
        {
            int depth = r.TokenType == token ? r.Depth : r.Depth - 1;
            var l = GetLineInfo(r);
            while (true)
            {
                if (r.TokenType == token && r.Depth <= depth)
                {
                    r.Read();
                    return;
                }
                // Once the input is exhausted Read keeps returning false, and without this check
                // the loop would never end. None and Undefined both stop the scan with an error.
                if (r.TokenType == JsonToken.None || r.TokenType == JsonToken.Undefined)
                    ThrowScanFailed(l, token);

                r.Read();
            }
        }

        /// <summary>
        /// Searches the current object level for a name without consuming it. endDepth is the depth
        /// of this object's EndObject: the current depth when already on it, otherwise one less,
        /// because members sit one level deeper than their object's braces. Example: from "a" at
        /// depth 1 in the root object, endDepth is 0, so only the root's } ends the search, while a
        /// nested object's } at depth 1 is passed.
        /// </summary>
        private static bool AdvanceToPropertyName(this JsonReader r, string key)
        {
            int depth = r.Depth;
            int endDepth = r.TokenType == JsonToken.EndObject ? depth : depth - 1;
            var l = GetLineInfo(r);
            while (true)
            {
                // The depth test keeps a property of the same name inside a nested object from
                // matching.
                if (r.IsPropertyName(key) && r.Depth == depth)
                    return true;

                if (r.TokenType == JsonToken.None || r.TokenType == JsonToken.Undefined)
                    ThrowScanFailed(l, JsonToken.PropertyName);

                if (r.TokenType == JsonToken.EndObject && r.Depth <= endDepth)
                    return false;

                r.Read();
            }
        }

        /// <summary>
        /// Line and column exist only on JsonTextReader. Other readers get -1,-1, which LineInfo
        /// prints as "No Position Info".
        /// </summary>
        private static LineInfo GetLineInfo(this JsonReader r)
        {
            var tr = r as JsonTextReader;
            return tr != null ? new LineInfo(tr.LineNumber, tr.LinePosition) : new LineInfo(-1, -1);
        }

        /// <summary>
        /// Holds a position captured before a scan, so it can still be reported after the reader
        /// has moved on.
        /// </summary>
        private struct LineInfo
        {
            public LineInfo(int l, int c)
            {
                Line = l;
                Column = c;
            }
            public int Line;
            public int Column;

            public override string ToString()
            {
                if (Line == -1 && Column == -1)
                    return "No Position Info";
                return string.Format("Line {0}:{1}", Line, Column);
            }
        }

        /// <summary>
        /// The JetBrains ContractAnnotation "=&gt; halt" tells that tooling the method never
        /// returns. The C# compiler ignores it, which is why callers still carry trailing return
        /// statements.
        /// </summary>
        [ContractAnnotation("=> halt")]
        private static void ThrowUnexpectedToken(JsonReader r, JsonToken token)
        {
            throw new Exception(string.Format("{0}, Path: {1}, Expected: {2}, but {3}, ", GetLineInfo(r), r.Path, token, r.TokenType));
        }

        /// <summary>
        /// The position reported is the one passed in, which the scanners capture at their start
        /// rather than where the input ran out.
        /// </summary>
        [ContractAnnotation("=> halt")]
        private static void ThrowScanFailed(LineInfo l, JsonToken token)
        {
            throw new Exception(string.Format("{0}, Scaning {1} failed.", l, token));
        }

        [ContractAnnotation("=> halt")]
        private static void ThrowUpToFailed(JsonReader r, JsonToken token)
        {
            throw new Exception(string.Format("{0}, Path: {1}, UpTo {2} failed.", GetLineInfo(r), r.Path, token));
        }

        [ContractAnnotation("=> halt")]
        private static void ThrowNoSuchProperty(JsonReader r, string key)
        {
            throw new Exception(string.Format("{0}, Path: {1}, No such property: {2}", GetLineInfo(r), r.Path, key));
        }

        /// <summary>
        /// The out parameter is never assigned because the method always throws. It lets T be
        /// inferred from the caller's variable, so the message can name that type in full.
        /// </summary>
        [ContractAnnotation("=> halt")]
        private static void ThrowNoSuchValue<T>(JsonReader r, out T value)
        {
            throw new Exception(string.Format("{0}, Path: {1}, No such value. Expected {2} but {3}", GetLineInfo(r), r.Path, typeof(T).FullName, r.TokenType));
        }

        /// <summary>
        /// value is never read; it only lets T be inferred for the type name in the message.
        /// </summary>
        [ContractAnnotation("=> halt")]
        private static void ThrowReadObjectFailed<T>(JsonReader r, T value)
        {
            throw new Exception(string.Format("{0}, Path: {1}, Object({2}) failed to read.", GetLineInfo(r), r.Path, typeof(T).FullName));
        }
        #endregion

        #region Array 
        /// <summary>
        /// Each element helper reads one required value through the strict Value overload and adds
        /// it to the collection, so a token of the wrong type throws instead of being skipped. The
        /// reader ends on the next element or on the array's EndArray.
        /// </summary>
        public static void Value(this JsonReader r, ICollection<string> collection)
        {
            string v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<char> collection)
        {
            char v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<bool> collection)
        {
            bool v;
            r.Value(out v);
            collection.Add(v);
        }

        /// <summary>
        /// Numeric element helpers inherit the narrowing of their TryValue overload, e.g. an
        /// Integer token 300 read for byte arrives as 44.
        /// </summary>
        public static void Value(this JsonReader r, ICollection<byte> collection)
        {
            byte v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<sbyte> collection)
        {
            sbyte v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<short> collection)
        {
            short v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<ushort> collection)
        {
            ushort v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<int> collection)
        {
            int v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<uint> collection)
        {
            uint v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<long> collection)
        {
            long v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<ulong> collection)
        {
            ulong v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<float> collection)
        {
            float v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<double> collection)
        {
            double v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<decimal> collection)
        {
            decimal v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<DateTime> collection)
        {
            DateTime v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<DateTimeOffset> collection)
        {
            DateTimeOffset v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<Guid> collection)
        {
            Guid v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<TimeSpan> collection)
        {
            TimeSpan v;
            r.Value(out v);
            collection.Add(v);
        }

        /// <summary>
        /// The nullable helpers read through the non-nullable value reader and add the result
        /// converted to the nullable type, so every element added has a value, and a JSON null
        /// element reaches the non-nullable reader and throws.
        /// </summary>
        public static void Value(this JsonReader r, ICollection<char?> collection)
        {
            char v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<bool?> collection)
        {
            bool v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<byte?> collection)
        {
            byte v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<sbyte?> collection)
        {
            sbyte v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<short?> collection)
        {
            short v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<ushort?> collection)
        {
            ushort v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<int?> collection)
        {
            int v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<uint?> collection)
        {
            uint v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<long?> collection)
        {
            long v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<ulong?> collection)
        {
            ulong v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<float?> collection)
        {
            float v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<double?> collection)
        {
            double v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<decimal?> collection)
        {
            decimal v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<DateTime?> collection)
        {
            DateTime v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<DateTimeOffset?> collection)
        {
            DateTimeOffset v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<Guid?> collection)
        {
            Guid v;
            r.Value(out v);
            collection.Add(v);
        }

        public static void Value(this JsonReader r, ICollection<TimeSpan?> collection)
        {
            TimeSpan v;
            r.Value(out v);
            collection.Add(v);
        }

        /// <summary>
        /// Uri elements go through TryValue(out Uri), so null or empty strings are added as null
        /// entries.
        /// </summary>
        public static void Value(this JsonReader r, ICollection<Uri> collection)
        {
            Uri v;
            r.Value(out v);
            collection.Add(v);
        }

        /// <summary>
        /// Reads "key": [ ... ] into collection. The collection is cleared first, so it ends empty
        /// when the key is absent and holds only the leading elements when reading stops early.
        /// True means the array closed after elements that were all accepted. Example: for
        /// "ids":[1,2,"x"] read as int, if GenTryValue rejects "x" then 1 and 2 stay, the reader is
        /// moved past ], and false is returned.
        /// </summary>
        public static bool TryProperty<T>(this JsonReader r, string key, ICollection<T> collection)
        {
            // A null collection is rejected before anything is read, so the reader has not moved
            // when this throws.
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            collection.Clear();

            // The depth of the property name is recorded so UpTo can bring the reader back to this
            // level, just past the array, from wherever the loop stopped.
            int depth = r.Depth;
            if (r.TryPropertyName(key))
            {
                if (r.TryStartArray())
                {
                    while (true)
                    {
                        if (r.TryEndArray())
                            return true;
                        // GenTryValue does not consume a rejected token; breaking out hands the
                        // cleanup to UpTo below.
                        if (!r.GenTryValue(out T v)) // not expected token
                            break;
                        collection.Add(v);
                    }
                }
                else
                    r.DropValue();
                // After the else branch dropped a non-array value the reader is already at this
                // level, so UpTo does not move it. After a broken array it climbs out through the
                // closing ].
                r.UpTo(depth);
            }
            return false;
        }

        /// <summary>
        /// Generic bridge for element reading: it calls tryValueDispatcher.Dispatch with the
        /// reader, the out slot, default(T) and true, and returns its result.
        /// </summary>
        private static bool GenTryValue<T>(this JsonReader r, out T v)
        {
            return tryValueDispatcher.Dispatch(r, out v, default(T), true);
        }

        /// <summary>
        /// A new list is always allocated, even when the property is missing, so the out value is
        /// never null.
        /// </summary>
        public static bool TryProperty<T>(this JsonReader r, string key, out List<T> collection)
        {
            collection = new List<T>();
            return TryProperty(r, key, collection);
        }

        /// <summary>
        /// The result is a HashSet, so duplicate elements in the input collapse into one entry
        /// without an error.
        /// </summary>
        public static bool TryProperty<T>(this JsonReader r, string key, out HashSet<T> collection)
        {
            collection = new HashSet<T>();
            return TryProperty(r, key, (ICollection<T>)collection);
        }

        /// <summary>
        /// Strict form. Any false result, including a present property whose value is not a fully
        /// accepted array, is reported as a missing property.
        /// </summary>
        public static JsonReader Property<T>(this JsonReader r, string key, ICollection<T> collection)
        {
            if (TryProperty(r, key, collection))
                return r;
            ThrowNoSuchProperty(r, key);
            return r;
        }

        public static JsonReader Property<T>(this JsonReader r, string key, out List<T> collection)
        {
            if (TryProperty(r, key, out collection))
                return r;
            ThrowNoSuchProperty(r, key);
            return r;
        }

        public static void Property<T>(this JsonReader r, string key, out HashSet<T> collection)
        {
            if (TryProperty(r, key, out collection))
                return;
            ThrowNoSuchProperty(r, key);
        }
        #endregion

        #region Dictionary Array
        /// <summary>
        /// Reads a dictionary stored as an array of entry objects, each exactly {"Key": k, "Value":
        /// v}, in that order and with no other members. Any deviation ends the loop; entries added
        /// before it stay in dict, the reader is unwound past the array, and false is returned.
        /// Example: [{"Key":"a","Value":1},{"Value":2,"Key":"b"}] adds "a", then stops because the
        /// second entry does not start with "Key".
        /// </summary>
        public static bool TryProperty<TKey, TValue>(this JsonReader r, string key, IDictionary<TKey, TValue> dict)
        {
            if (dict == null)
                throw new ArgumentNullException(nameof(dict));
            dict.Clear();

            int depth = r.Depth;
            if (r.TryPropertyName(key))
            {
                if (r.TryStartArray())
                {
                    while (true)
                    {
                        if (r.TryEndArray())
                            return true;
                        if (!r.TryStartObject())
                            break;
                        if(!r.TryPropertyName("Key"))
                            break;
                        if (!r.GenTryValue(out TKey mapKey))
                            break;
                        if (!r.TryPropertyName("Value"))
                            break;
                        if (!r.GenTryValue(out TValue mapValue))
                            break;
                        // Requiring EndObject right after Value means an entry with any extra
                        // member stops the whole read.
                        if (!r.TryEndObject())
                            break;

                        // Add is used rather than the indexer, so a repeated Key in the input
                        // throws from Add instead of replacing the earlier entry.
                        dict.Add(mapKey, mapValue);
                    }
                }
                else
                    r.DropValue();
                // Same recovery as the collection reader: from inside a broken entry object, UpTo
                // climbs through that object and the array to the recorded property level.
                r.UpTo(depth);
            }
            return false;
        }

        /// <summary>
        /// Variant in which func reads each entry's members. func is called with a default pair
        /// while the reader is inside the entry object; it must read through a reader it has
        /// captured, consume every member, and return the filled pair, because EndObject has to be
        /// next afterwards. The returned pair is cast to KeyValuePair and passed to Add.
        /// </summary>
        public static bool TryProperty<TKey, TValue>(this JsonReader r, string key, IDictionary<TKey, TValue> dict, Func<Pair<TKey, TValue>, Pair<TKey, TValue>> func)
        {
            if (dict == null)
                throw new ArgumentNullException(nameof(dict));
            dict.Clear();

            int depth = r.Depth;
            if (r.TryPropertyName(key))
            {
                if (r.TryStartArray())
                {
                    while (true)
                    {
                        if (r.TryEndArray())
                            return true;
                        if (!r.TryStartObject())
                            break;
                        var p = default(Pair<TKey, TValue>);
                        p = func(p);

                        if (!r.TryEndObject())
                            break;

                        // A key repeated across entries makes Add throw, as in the fixed Key/Value
                        // reader.
                        dict.Add((KeyValuePair<TKey, TValue>)p);
                    }
                }
                else
                    r.DropValue();
                r.UpTo(depth);
            }
            return false;
        }

        /// <summary>
        /// Strict form. It throws a missing-property error for any false result, including a
        /// malformed entry array.
        /// </summary>
        public static void Property<TKey, TValue>(this JsonReader r, string key, IDictionary<TKey, TValue> dict)
        {
            if (TryProperty(r, key, dict))
                return;
            ThrowNoSuchProperty(r, key);
        }

        /// <summary>
        /// Strict form of the func variant, with the same reporting.
        /// </summary>
        public static void Property<TKey, TValue>(this JsonReader r, string key, IDictionary<TKey, TValue> dict, Func<Pair<TKey, TValue>, Pair<TKey, TValue>> func)
        {
            if (TryProperty(r, key, dict, func))
                return;
            ThrowNoSuchProperty(r, key);
        }
        #endregion

        #region Range Value
        /// <summary>
        /// Reads an object whose members are exactly "x" then "y", with nothing else. Any mismatch
        /// skips the rest of the object through UpTo and yields defValue. Example: {"y":4,"x":3}
        /// fails at the first name because the order is fixed, so v is defValue and the reader is
        /// left after the }.
        /// </summary>
        public static bool TryObject(this JsonReader r, out PointI v, PointI defValue=default(PointI))
        {
            // Depth is recorded at the StartObject, so after a partial read UpTo climbs back to
            // this object's } and steps past it, even when the failure left the reader on that }
            // itself.
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            // When the current token is not an object, nothing is consumed and defValue is
            // returned.
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same fixed member order and recovery as the PointI reader.
        /// </summary>
        public static bool TryObject(this JsonReader r, out PointF v, PointF defValue = default(PointF))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Members must appear exactly as left, top, right, bottom. Missing, reordered or extra
        /// members make the whole object fall back to defValue.
        /// </summary>
        public static bool TryObject(this JsonReader r, out RectI v, RectI defValue = default(RectI))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("left", out v.left, 0) && r.TryProperty("top", out v.top, 0) &&
                    r.TryProperty("right", out v.right, 0) && r.TryProperty("bottom", out v.bottom, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same fixed order and fallback as the RectI reader.
        /// </summary>
        public static bool TryObject(this JsonReader r, out RectF v, RectF defValue = default(RectF))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("left", out v.left, 0) && r.TryProperty("top", out v.top, 0) &&
                    r.TryProperty("right", out v.right, 0) && r.TryProperty("bottom", out v.bottom, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict form. The message names the type that failed, but because TryObject already
        /// skipped the object, the reported position is after it.
        /// </summary>
        public static void Object(this JsonReader r, out PointI v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out PointF v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out RectI v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out RectF v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        /// <summary>
        /// The name is consumed first and the object read second. Any false result sets v to
        /// defValue, whatever TryObject wrote.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out PointI v, PointI defValue = default(PointI))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out PointF v, PointF defValue = default(PointF))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out RectI v, RectI defValue = default(RectI))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out RectF v, RectF defValue = default(RectF))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict form: throws if the name is not next, or if the value is not an object with
        /// exactly the expected members.
        /// </summary>
        public static void Property(this JsonReader r, string key, out PointI v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out PointF v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out RectI v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out RectF v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        /// <summary>
        /// Rename fallback: the old name is tried first, and when that read returns false the new
        /// name is required and read strictly.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out PointI v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out PointF v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out RectI v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out RectF v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }
        #endregion

        #region Unity Object
        /// <summary>
        /// Unity vector components are floats, so each must be a Float token. An integer literal
        /// such as 1 arrives as an Integer token, which the float reader rejects, and the whole
        /// object then falls back to defValue.
        /// </summary>
        public static bool TryObject(this JsonReader r, out Vector2 v, Vector2 defValue = default(Vector2))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Members must be x, y, z in that order, with the same Float-token requirement and
        /// fallback.
        /// </summary>
        public static bool TryObject(this JsonReader r, out Vector3 v, Vector3 defValue = default(Vector3))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) && r.TryProperty("z", out v.z, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Members must be x, y, z, w in that order. The object is skipped and defValue used on any
        /// mismatch.
        /// </summary>
        public static bool TryObject(this JsonReader r, out Vector4 v, Vector4 defValue = default(Vector4))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) && 
                    r.TryProperty("z", out v.z, 0) && r.TryProperty("w", out v.w, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// The four components are stored as read, in the order x, y, z, w; nothing here normalizes
        /// the quaternion.
        /// </summary>
        public static bool TryObject(this JsonReader r, out Quaternion v, Quaternion defValue = default(Quaternion))
        {
            int depth = r.Depth;
            if (r.TryStartObject())
            {
                if (r.TryProperty("x", out v.x, 0) && r.TryProperty("y", out v.y, 0) &&
                    r.TryProperty("z", out v.z, 0) && r.TryProperty("w", out v.w, 0) &&
                    r.TryEndObject())
                {
                    return true;
                }
                r.UpTo(depth);
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict forms for Unity values throw a read-failed error naming the type, after the
        /// failed object has already been skipped.
        /// </summary>
        public static void Object(this JsonReader r, out Vector2 v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out Vector3 v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out Vector4 v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        public static void Object(this JsonReader r, out Quaternion v)
        {
            if (TryObject(r, out v))
                return;
            ThrowReadObjectFailed(r, v);
        }

        /// <summary>
        /// The name is consumed first and the object read second. When the name matches but the
        /// object is rejected, v is defValue and the object has been skipped.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out Vector2 v, Vector2 defValue = default(Vector2))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out Vector3 v, Vector3 defValue = default(Vector3))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out Vector4 v, Vector4 defValue = default(Vector4))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out Quaternion v, Quaternion defValue = default(Quaternion))
        {
            if (r.TryPropertyName(key) && TryObject(r, out v, defValue))
                return true;
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict property read: PropertyName throws if the key is not next, then Object throws if
        /// the value is not a well-formed vector.
        /// </summary>
        public static void Property(this JsonReader r, string key, out Vector2 v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out Vector3 v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out Vector4 v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        public static void Property(this JsonReader r, string key, out Quaternion v)
        {
            r.PropertyName(key);
            Object(r, out v);
        }

        /// <summary>
        /// Rename fallback for vectors: the old name is tried first, then the new name is required.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out Vector2 v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out Vector3 v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out Vector4 v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }

        /// <summary>
        /// Same fallback for quaternions.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out Quaternion v)
        {
            if (!TryProperty(r, oldKey, out v))
                Property(r, newKey, out v);
        }
        #endregion

        #region Primitive Value
        /// <summary>
        /// A JSON null counts as a string here: it succeeds with v null and is consumed. The
        /// value-type readers below do not accept a Null token.
        /// </summary>
        public static bool TryValue(this JsonReader r, out string v, string defValue=default(string))
        {
            switch (r.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.String:
                    v = r.Value as string;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Only a one-character string is accepted. Example: "a" gives 'a', while "" or "ab" fails
        /// and leaves the token in place.
        /// </summary>
        public static bool TryValue(this JsonReader r, out char v, char defValue=default(char))
        {
            switch (r.TokenType)
            {
                case JsonToken.String:
                    string s = r.Value as string;
                    if (s != null && s.Length == 1)
                    {
                        v = s[0];
                        r.Read();
                        return true;
                    }
                    break;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Only a Boolean token is accepted; the string "true" or the number 1 is rejected.
        /// </summary>
        public static bool TryValue(this JsonReader r, out bool v, bool defValue=default(bool))
        {
            switch (r.TokenType)
            {
                case JsonToken.Boolean:
                    v = (bool)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// JsonTextReader boxes Integer tokens as long, so the value is unboxed as long and then
        /// narrowed with a plain cast. In C#'s default unchecked context an out-of-range number
        /// wraps instead of failing: 300 becomes 44.
        /// </summary>
        public static bool TryValue(this JsonReader r, out byte v, byte defValue = default(byte))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (byte)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same narrowing: 200 becomes -56 as an sbyte.
        /// </summary>
        public static bool TryValue(this JsonReader r, out sbyte v, sbyte defValue=default(sbyte))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (sbyte)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same narrowing: 40000 becomes -25536 as a short.
        /// </summary>
        public static bool TryValue(this JsonReader r, out short v, short defValue=default(short))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (short)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same narrowing: -1 becomes 65535 as a ushort.
        /// </summary>
        public static bool TryValue(this JsonReader r, out ushort v, ushort defValue=default(ushort))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (ushort)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same narrowing: 3000000000 becomes -1294967296 as an int.
        /// </summary>
        public static bool TryValue(this JsonReader r, out int v, int defValue=default(int))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (int)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same narrowing: -1 becomes 4294967295 as a uint.
        /// </summary>
        public static bool TryValue(this JsonReader r, out uint v, uint defValue=default(uint))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (uint)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// No narrowing is needed, but only Integer tokens are accepted, so 1.0 (a Float token) is
        /// rejected.
        /// </summary>
        public static bool TryValue(this JsonReader r, out long v, long defValue=default(long))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// The long is reinterpreted, so -1 becomes 18446744073709551615.
        /// </summary>
        public static bool TryValue(this JsonReader r, out ulong v, ulong defValue=default(ulong))
        {
            switch (r.TokenType)
            {
                case JsonToken.Integer:
                    v = (ulong)(long)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Only Float tokens are accepted, so 2 written without a decimal point is rejected. The
        /// value is unboxed as double, which is what the reader yields for floats by default, then
        /// rounded to the nearest float.
        /// </summary>
        public static bool TryValue(this JsonReader r, out float v, float defValue=default(float))
        {
            switch (r.TokenType)
            {
                case JsonToken.Float:
                    v = (float)(double)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Integer tokens are rejected here as well; only numbers written as floats pass.
        /// </summary>
        public static bool TryValue(this JsonReader r, out double v, double defValue=default(double))
        {
            switch (r.TokenType)
            {
                case JsonToken.Float:
                    v = (double)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// The decimal is converted from the double the reader produced, so it carries the double's
        /// approximation, not every digit of the JSON literal.
        /// </summary>
        public static bool TryValue(this JsonReader r, out decimal v, decimal defValue=default(decimal))
        {
            switch (r.TokenType)
            {
                case JsonToken.Float:
                    v = (decimal)(double)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// A Date token appears only when the reader's date parsing recognised the string.
        /// Otherwise the text stays a String token and is rejected here.
        /// </summary>
        public static bool TryValue(this JsonReader r, out DateTime v, DateTime defValue = default(DateTime))
        {
            switch (r.TokenType)
            {
                case JsonToken.Date:
                    v = (DateTime)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Unboxing needs the boxed value to be a DateTimeOffset exactly, which depends on the
        /// reader being set to parse dates as DateTimeOffset; a boxed DateTime cannot be unboxed
        /// this way.
        /// </summary>
        public static bool TryValue(this JsonReader r, out DateTimeOffset v, DateTimeOffset defValue = default(DateTimeOffset))
        {
            switch (r.TokenType)
            {
                case JsonToken.Date:
                    v = (DateTimeOffset)r.Value;
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// The text goes through TimeSpan.Parse. Example: "1.02:03:04" is 1 day, 2 hours, 3 minutes
        /// and 4 seconds. A string that does not parse throws FormatException instead of returning
        /// false.
        /// </summary>
        public static bool TryValue(this JsonReader r, out TimeSpan v, TimeSpan defValue = default(TimeSpan))
        {
            switch (r.TokenType)
            {
                case JsonToken.String:
                    v = TimeSpan.Parse(r.Value as string);
                    r.Read();
                    return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Null handling for the nullable readers: a Null token yields null and is consumed.
        /// Otherwise the plain reader is tried; its default argument never reaches the caller,
        /// because on failure defValue is used.
        /// </summary>
        public static bool TryValue(this JsonReader r, out char? v, char? defValue = default(char?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out char o, '\0'))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same pattern: null, or a Boolean token, succeeds; anything else gives defValue and
        /// nothing is consumed.
        /// </summary>
        public static bool TryValue(this JsonReader r, out bool? v, bool? defValue = default(bool?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out bool o, false))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out byte? v, byte? defValue = default(byte?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out byte o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out sbyte? v, sbyte? defValue = default(sbyte?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out sbyte o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out short? v, short? defValue = default(short?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out short o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out ushort? v, ushort? defValue = default(ushort?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out ushort o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same pattern, and a non-null value keeps the plain reader's wrapping, so 3000000000
        /// becomes -1294967296.
        /// </summary>
        public static bool TryValue(this JsonReader r, out int? v, int? defValue = default(int?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out int o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out uint? v, uint? defValue = default(uint?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out uint o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out long? v, long? defValue = default(long?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out long o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out ulong? v, ulong? defValue = default(ulong?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out ulong o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same pattern; an Integer token is still rejected, since only the Float-token reader is
        /// tried.
        /// </summary>
        public static bool TryValue(this JsonReader r, out float? v, float? defValue = default(float?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out float o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out double? v, double? defValue = default(double?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out double o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out decimal? v, decimal? defValue = default(decimal?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out decimal o, 0))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out DateTime? v, DateTime? defValue = default(DateTime?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out DateTime o, default))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        public static bool TryValue(this JsonReader r, out DateTimeOffset? v, DateTimeOffset? defValue = default(DateTimeOffset?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out DateTimeOffset o, default))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same pattern. A non-null token is handed to the Guid TryValue overload, which fills the
        /// value when it succeeds.
        /// </summary>
        public static bool TryValue(this JsonReader r, out Guid? v, Guid? defValue = default(Guid?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out Guid o, default))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same pattern. The non-null case uses TimeSpan.Parse, so unparsable text still throws.
        /// </summary>
        public static bool TryValue(this JsonReader r, out TimeSpan? v, TimeSpan? defValue = default(TimeSpan?))
        {
            if (r.ExamineNull(out v))
                return true;
            if (r.TryValue(out TimeSpan o, default))
            {
                v = o;
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Accepts Null or String tokens. A string that TryConvertGuid accepts becomes that Guid's
        /// 16 bytes; any other non-empty string is Base64-decoded, and invalid Base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        public static bool TryValue(this JsonReader r, out byte[] v)
        {
            // v starts as null, so a JSON null leaves it null while still counting as success.
            v = default;
            switch (r.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.String:
                    string s = r.Value as string;
                    if (s != null)
                    {
                        if (0 < s.Length)
                        {
                            Guid g;
                            // Guid.ToByteArray stores the first three groups little-endian, so the
                            // bytes are not in the order of the text's hex digits.
                            v = TryConvertGuid(s, out g) ? g.ToByteArray() : Convert.FromBase64String(s);
                        }
                        else
                        {
                            // An empty string yields a zero-length array, which is kept distinct
                            // from the null returned for a JSON null.
                            v = new byte[0];
                        }
                    }
                    r.Read();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null and empty strings both give a null Uri and count as success. Other text goes to new
        /// Uri(s), which throws UriFormatException for relative or malformed input instead of
        /// returning false.
        /// </summary>
        public static bool TryValue(this JsonReader r, out Uri v)
        {
            switch (r.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.String:
                    string s = r.Value as string;
                    v = s.IsNullOrEmpty() ? default : new Uri(s);
                    r.Read();
                    return true;
            }
            v = default;
            return false;
        }
        /// <summary>
        /// The strict value readers all follow one pattern: they succeed exactly when the matching
        /// TryValue does, and otherwise throw with the expected type's full name and the actual
        /// token, leaving the reader on that token.
        /// </summary>
        public static void Value(this JsonReader r, out string v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out char v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict bool: only a Boolean token passes.
        /// </summary>
        public static void Value(this JsonReader r, out bool v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out byte v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out sbyte v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out short v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out ushort v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict int keeps the wrapping cast of TryValue(out int).
        /// </summary>
        public static void Value(this JsonReader r, out int v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out uint v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out long v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out ulong v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict float: an Integer token such as 5 throws here.
        /// </summary>
        public static void Value(this JsonReader r, out float v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out double v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out decimal v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out DateTime v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out DateTimeOffset v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out Guid v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out TimeSpan v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// The strict nullable forms accept a Null token as null and throw only when the token is
        /// neither null nor the right kind.
        /// </summary>
        public static void Value(this JsonReader r, out char? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out bool? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out byte? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out sbyte? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out short? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out ushort? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out int? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out uint? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out long? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out ulong? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out float? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out double? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out decimal? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out DateTime? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out DateTimeOffset? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out Guid? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void Value(this JsonReader r, out TimeSpan? v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict byte[]: Null or String tokens pass, and Base64 errors still surface as
        /// FormatException.
        /// </summary>
        public static void Value(this JsonReader r, out byte[] v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict Uri: null or empty text gives null; a relative string throws UriFormatException
        /// from the Uri constructor.
        /// </summary>
        public static void Value(this JsonReader r, out Uri v)
        {
            if (r.TryValue(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Optional property read. When the name is next but the value is the wrong kind, DropValue
        /// skips it so the reader still ends on the following member. When the name is not next,
        /// nothing moves. Either way v becomes defValue and false is returned.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out string v, string defValue=default(string))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                // Without this drop, a rejected value would stay as the current token and the next
                // property read would fail on it.
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same optional pattern; a value such as "ab" is dropped and defValue returned.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out char v, char defValue=default(char))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out bool v, bool defValue=default(bool))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out byte v, byte defValue = default(byte))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out sbyte v, sbyte defValue=default(sbyte))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out short v, short defValue=default(short))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out ushort v, ushort defValue=default(ushort))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same optional pattern with int: a Float 1.5 is dropped and defValue returned, while an
        /// Integer too large for int wraps and is accepted.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out int v, int defValue=default(int))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out uint v, uint defValue=default(uint))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out long v, long defValue=default(long))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out ulong v, ulong defValue=default(ulong))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same optional pattern with float: a whole number written as 3 is dropped, because it is
        /// an Integer token.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out float v, float defValue=default(float))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out double v, double defValue=default(double))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out decimal v, decimal defValue=default(decimal))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out DateTime v, DateTime defValue = default(DateTime))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out DateTimeOffset v, DateTimeOffset defValue = default(DateTimeOffset))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out Guid v, Guid defValue = default(Guid))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Same optional pattern, except that a string that is not a valid TimeSpan throws from
        /// TimeSpan.Parse instead of being dropped.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out TimeSpan v, TimeSpan defValue = default(TimeSpan))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out char? v, char? defValue=default(char?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out bool? v, bool? defValue=default(bool?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out byte? v, byte? defValue = default(byte?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out sbyte? v, sbyte? defValue=default(sbyte?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out short? v, short? defValue=default(short?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out ushort? v, ushort? defValue=default(ushort?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Nullable optional read. A JSON null is accepted and gives null with true, which differs
        /// from a missing name, where defValue is returned with false.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out int? v, int? defValue=default(int?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out uint? v, uint? defValue=default(uint?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out long? v, long? defValue=default(long?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out ulong? v, ulong? defValue=default(ulong?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out float? v, float? defValue=default(float?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out double? v, double? defValue=default(double?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out decimal? v, decimal? defValue=default(decimal?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out DateTime? v, DateTime? defValue = default(DateTime?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out DateTimeOffset? v, DateTimeOffset? defValue = default(DateTimeOffset?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out Guid? v, Guid? defValue = default(Guid?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryProperty(this JsonReader r, string key, out TimeSpan? v, TimeSpan? defValue = default(TimeSpan?))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// byte[] optional read. There is no default parameter, so a missing or rejected value
        /// gives null.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out byte[] v)
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v))
                    return true;
                r.DropValue();
            }
            v = default;
            return false;
        }

        /// <summary>
        /// Uri optional read. A missing name and a null or empty string both leave v null; only the
        /// return value tells them apart.
        /// </summary>
        public static bool TryProperty(this JsonReader r, string key, out Uri v)
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValue(out v))
                    return true;
                r.DropValue();
            }
            v = default;
            return false;
        }

        /// <summary>
        /// Strict property read: the name must be next and the value must be acceptable, else it
        /// throws. This overload returns the reader so calls can be chained.
        /// </summary>
        public static JsonReader Property(this JsonReader r, string key, out string v)
        {
            r.PropertyName(key);
            r.Value(out v);
            return r;
        }

        /// <summary>
        /// Same strict pattern, but returning void, so it cannot be chained; only a few overloads
        /// here return the reader.
        /// </summary>
        public static void Property(this JsonReader r, string key, out char v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static JsonReader Property(this JsonReader r, string key, out bool v)
        {
            r.PropertyName(key);
            r.Value(out v);
            return r;
        }

        public static void Property(this JsonReader r, string key, out byte v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out sbyte v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out short v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out ushort v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        /// <summary>
        /// Chainable strict int read, with the same wrapping cast as TryValue(out int).
        /// </summary>
        public static JsonReader Property(this JsonReader r, string key, out int v)
        {
            r.PropertyName(key);
            r.Value(out v);
            return r;
        }

        public static void Property(this JsonReader r, string key, out uint v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out long v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out ulong v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        /// <summary>
        /// Chainable strict float read; an Integer token throws.
        /// </summary>
        public static JsonReader Property(this JsonReader r, string key, out float v)
        {
            r.PropertyName(key);
            r.Value(out v);
            return r;
        }

        public static void Property(this JsonReader r, string key, out double v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out decimal v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out DateTime v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out DateTimeOffset v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out Guid v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out TimeSpan v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out char? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out bool? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out byte? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out sbyte? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out short? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out ushort? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        /// <summary>
        /// Strict nullable read: a JSON null is accepted, while a missing name still throws.
        /// </summary>
        public static void Property(this JsonReader r, string key, out int? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out uint? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out long? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out ulong? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out float? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out double? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out decimal? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out DateTime? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out DateTimeOffset? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out Guid? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out TimeSpan? v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        /// <summary>
        /// Strict byte[] read: the name is required, and a JSON null gives null without an error.
        /// </summary>
        public static void Property(this JsonReader r, string key, out byte[] v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        public static void Property(this JsonReader r, string key, out Uri v)
        {
            r.PropertyName(key);
            r.Value(out v);
        }

        /// <summary>
        /// Rename fallback for primitives. The old name is tried with the optional reader; whenever
        /// that returns false the new name is read strictly. If the old name was present with a
        /// rejected value, that value has already been dropped, so the new name must come right
        /// after it.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out string v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out char v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out bool v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out byte v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out sbyte v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out short v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out ushort v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        /// <summary>
        /// Same fallback for int.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out int v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out uint v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out long v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out ulong v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out float v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out double v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out decimal v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out DateTime v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out DateTimeOffset v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out Guid v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out TimeSpan v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        /// <summary>
        /// Same fallback. A null under the old name counts as success, so the new name is not read.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out char? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out bool? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out byte? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out sbyte? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out short? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out ushort? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out int? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out uint? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out long? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out ulong? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out float? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out double? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out decimal? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out DateTime? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out DateTimeOffset? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out Guid? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out TimeSpan? v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        public static void Property(this JsonReader r, string oldKey, string newKey, out byte[] v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }

        /// <summary>
        /// Same fallback for Uri. A null or empty string under the old name counts as success.
        /// </summary>
        public static void Property(this JsonReader r, string oldKey, string newKey, out Uri v)
        {
            if (!r.TryProperty(oldKey, out v))
                r.Property(newKey, out v);
        }
        #endregion

        #region Enum, DateTime, TimeSpan
        /// <summary>
        /// Reads a string token (a JSON null included) and converts it with ToEnum&lt;T&gt;(false).
        /// Non-string tokens give defValue and are not consumed.
        /// </summary>
        public static bool TryValueEnum<T>(this JsonReader r, out T v, T defValue = default(T))
            where T : struct
        {
            if(r.TryValue(out string s, null))
            {
                v = s.ToEnum<T>(false);
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Reads an Integer token through the int reader and converts it with IntToEnum32&lt;T&gt;,
        /// so the number passes the int cast before conversion.
        /// </summary>
        public static bool TryValueEnumInt<T>(this JsonReader r, out T v, T defValue = default(T))
            where T : struct
        {
            if (r.TryValue(out int i, 0))
            {
                v = i.IntToEnum32<T>();
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// DateTime.Ticks to DateTime
        /// </summary>
        public static bool TryValueFromLong(this JsonReader r, out DateTime v, DateTime defValue = default(DateTime))
        {
            // Decoded with DateTime.FromBinary, which takes the top two bits as the DateTimeKind
            // and the rest as ticks. A plain tick count with those bits clear therefore gives an
            // Unspecified DateTime with those ticks; 0 gives DateTime.MinValue.
            if (r.TryValue(out long l, 0))
            {
                v = DateTime.FromBinary(l);
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// TimeSpan.Ticks to TimeSpan
        /// </summary>
        public static bool TryValueFromLong(this JsonReader r, out TimeSpan v, TimeSpan defValue = default(TimeSpan))
        {
            // TimeSpan.FromTicks counts 10,000,000 ticks per second, so 600000000 gives one
            // minute. Only Integer tokens are accepted.
            if (r.TryValue(out long l, 0))
            {
                v = TimeSpan.FromTicks(l);
                return true;
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict enum read: it throws unless the token is a string or null, naming the enum type
        /// in the message.
        /// </summary>
        public static void ValueEnum<T>(this JsonReader r, out T v)
            where T : struct
        {
            if (r.TryValueEnum(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict numeric enum read: it throws unless an Integer token is current.
        /// </summary>
        public static void ValueEnumInt<T>(this JsonReader r, out T v)
            where T : struct
        {
            if (r.TryValueEnumInt(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Strict DateTime read from a long; the decoding is the same as in TryValueFromLong.
        /// </summary>
        public static void ValueFromLong(this JsonReader r, out DateTime v)
        {
            if (r.TryValueFromLong(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        public static void ValueFromLong(this JsonReader r, out TimeSpan v)
        {
            if (r.TryValueFromLong(out v))
                return;
            ThrowNoSuchValue(r, out v);
        }

        /// <summary>
        /// Optional enum property: a present value that is not a string is dropped, so the reader
        /// still advances past the member.
        /// </summary>
        public static bool TryPropertyEnum<T>(this JsonReader r, string key, out T v, T defValue = default(T))
            where T : struct
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValueEnum<T>(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Optional numeric enum property, with the same drop-and-default handling as the primitive
        /// properties.
        /// </summary>
        public static bool TryPropertyEnumInt<T>(this JsonReader r, string key, out T v, T defValue = default(T))
            where T : struct
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValueEnumInt<T>(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Optional DateTime property from a long; a non-integer value is dropped and defValue
        /// returned.
        /// </summary>
        public static bool TryPropertyFromLong(this JsonReader r, string key, out DateTime v, DateTime defValue = default(DateTime))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValueFromLong(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        public static bool TryPropertyFromLong(this JsonReader r, string key, out TimeSpan v, TimeSpan defValue = default(TimeSpan))
        {
            if (r.TryPropertyName(key))
            {
                if (r.TryValueFromLong(out v, defValue))
                    return true;
                r.DropValue();
            }
            v = defValue;
            return false;
        }

        /// <summary>
        /// Strict enum property, returning the reader for chaining. Any false result, including a
        /// present value of the wrong kind, is reported as a missing property.
        /// </summary>
        public static JsonReader PropertyEnum<T>(this JsonReader r, string key, out T v)
            where T : struct
        {
            if (r.TryPropertyEnum(key, out v))
                return r;
            ThrowNoSuchProperty(r, key);
            return r;
        }

        public static void PropertyEnumInt<T>(this JsonReader r, string key, out T v)
            where T : struct
        {
            if (r.TryPropertyEnumInt(key, out v))
                return;
            ThrowNoSuchProperty(r, key);
        }

        /// <summary>
        /// Strict DateTime-from-long property, chainable and reported the same way.
        /// </summary>
        public static JsonReader PropertyFromLong(this JsonReader r, string key, out DateTime v)
        {
            if (r.TryPropertyFromLong(key, out v))
                return r;
            ThrowNoSuchProperty(r, key);
            return r;
        }

        public static void PropertyFromLong(this JsonReader r, string key, out TimeSpan v)
        {
            if (r.TryPropertyFromLong(key, out v))
                return;
            ThrowNoSuchProperty(r, key);
        }

        /// <summary>
        /// Rename fallback for enums: the old name is tried first, then the new name is required.
        /// </summary>
        public static void PropertyEnum<T>(this JsonReader r, string oldKey, string newKey, out T v)
            where T : struct
        {
            if (!r.TryPropertyEnum(oldKey, out v))
                r.PropertyEnum(newKey, out v);
        }

        public static void PropertyEnumInt<T>(this JsonReader r, string oldKey, string newKey, out T v)
            where T : struct
        {
            if (!r.TryPropertyEnumInt(oldKey, out v))
                r.PropertyEnumInt(newKey, out v);
        }

        /// <summary>
        /// Rename fallback for DateTime read from a long.
        /// </summary>
        public static void PropertyFromLong(this JsonReader r, string oldKey, string newKey, out DateTime v)
        {
            if (!r.TryPropertyFromLong(oldKey, out v))
                r.PropertyFromLong(newKey, out v);
        }

        public static void PropertyFromLong(this JsonReader r, string oldKey, string newKey, out TimeSpan v)
        {
            if (!r.TryPropertyFromLong(oldKey, out v))
                r.PropertyFromLong(newKey, out v);
        }
        #endregion

        /// <summary>
        /// Shared null check for the nullable readers. v is always set to null; a Null token is
        /// consumed and reported as handled, and any other token is left for the caller to read.
        /// </summary>
        private static bool ExamineNull<T>(this JsonReader r, out T? v) where T : struct
        {
            v = default;
            if (r.TokenType == JsonToken.Null)
            {
                r.Read();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Created when the class is first used and shared by every GenTryValue call. It is set up
        /// with the method name TryValue and this class, and is what the generic collection and
        /// dictionary readers call to read each element.
        /// </summary>
        private static GenericDispatcherArg3Out2<bool> tryValueDispatcher = new GenericDispatcherArg3Out2<bool>().Setup("TryValue", typeof(JsonReaderExtMethod));
    }
}
