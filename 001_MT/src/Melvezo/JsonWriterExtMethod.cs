/*
 * Fluent JsonWriter extensions: each call writes tokens and returns the same writer, so
 * w.StartObject().Property("id", 3).Property("pos", pos).EndObject() writes {"id":3,"pos":{...}}
 * in one chain. Property overloads pair a name with a value, Object overloads write Unity vectors
 * and PointI as objects of their components, and collection overloads wrap the items in an array.
 * The output stays valid only while every Start call is closed by EndObject or End, in reverse
 * order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
    /// Writing side of JsonReaderExtMethod: the same layout (x/y objects, {Key, Value} arrays, enums as names or ints).
    public static class JsonWriterExtMethod
    {
        /// <summary>
        /// Opens an object as a value; close it with EndObject or End.
        /// </summary>
        public static JsonWriter StartObject(this JsonWriter w)
        {
            w.WriteStartObject();
            return w;
        }

        public static JsonWriter EndObject(this JsonWriter w)
        {
            w.WriteEndObject();
            return w;
        }

        /// <summary>
        /// No EndArray helper exists here; close arrays with End.
        /// </summary>
        public static JsonWriter StartArray(this JsonWriter w)
        {
            w.WriteStartArray();
            return w;
        }

        /// Closes the innermost open object or array.
        public static JsonWriter End(this JsonWriter w)
        {
            w.WriteEnd();
            return w;
        }

        public static JsonWriter PropertyName(this JsonWriter w, string key)
        {
            w.WritePropertyName(key);
            return w;
        }

        /// <summary>
        /// Writes "key":{ and leaves the object open for nested properties until EndObject.
        /// </summary>
        public static JsonWriter StartObjectProperty(this JsonWriter w, string key)
        {
            w.WritePropertyName(key);
            w.WriteStartObject();
            return w;
        }

        /// <summary>
        /// Writes "key":[ and leaves the array open; items are then added as values, and End closes
        /// it.
        /// </summary>
        public static JsonWriter StartArrayProperty(this JsonWriter w, string key)
        {
            w.WritePropertyName(key);
            w.WriteStartArray();
            return w;
        }

        #region Value
        /// <summary>
        /// A null string is written as JSON null.
        /// </summary>
        public static JsonWriter Value(this JsonWriter w, string v)
        {
            w.WriteValue(v);
            return w;
        }

        public static JsonWriter Value(this JsonWriter w, int v)
        {
            w.WriteValue(v);
            return w;
        }

        /// <summary>
        /// Writes the number that Enum32ToInt gives for v; the constraint only requires a struct,
        /// not an enum.
        /// </summary>
        public static JsonWriter ValueEnumInt<T>(this JsonWriter w, T v)
            where T : struct
        {
            w.WriteValue(v.Enum32ToInt());
            return w;
        }
        #endregion

        #region Object
        /// <summary>
        /// Example: PointI (3,4) gives {"x":3,"y":4}, the same x/y keys that the Vector2 form uses.
        /// </summary>
        public static JsonWriter Object(this JsonWriter w, PointI v)
        {
            w.WriteStartObject();
            w.WritePropertyName("x");
            w.WriteValue(v.x);
            w.WritePropertyName("y");
            w.WriteValue(v.y);
            w.WriteEndObject();
            return w;
        }

        public static JsonWriter Object(this JsonWriter w, Vector2 v)
        {
            w.WriteStartObject();
            w.WritePropertyName("x");
            w.WriteValue(v.x);
            w.WritePropertyName("y");
            w.WriteValue(v.y);
            w.WriteEndObject();
            return w;
        }

        public static JsonWriter Object(this JsonWriter w, Vector3 v)
        {
            w.WriteStartObject();
            w.WritePropertyName("x");
            w.WriteValue(v.x);
            w.WritePropertyName("y");
            w.WriteValue(v.y);
            w.WritePropertyName("z");
            w.WriteValue(v.z);
            w.WriteEndObject();
            return w;
        }

        /// <summary>
        /// Raw components in x, y, z, w order, not Euler angles; the identity gives
        /// {"x":0.0,"y":0.0,"z":0.0,"w":1.0}.
        /// </summary>
        public static JsonWriter Object(this JsonWriter w, Quaternion v)
        {
            w.WriteStartObject();
            w.WritePropertyName("x");
            w.WriteValue(v.x);
            w.WritePropertyName("y");
            w.WriteValue(v.y);
            w.WritePropertyName("z");
            w.WriteValue(v.z);
            w.WritePropertyName("w");
            w.WriteValue(v.w);
            w.WriteEndObject();
            return w;
        }
        #endregion

        #region Property
        public static JsonWriter Property(this JsonWriter w, string key, string v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        public static JsonWriter Property(this JsonWriter w, string key, bool v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        public static JsonWriter Property(this JsonWriter w, string key, int v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        public static JsonWriter Property(this JsonWriter w, string key, long v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        /// <summary>
        /// Floats are written with a decimal point, e.g. 2 becomes 2.0.
        /// </summary>
        public static JsonWriter Property(this JsonWriter w, string key, float v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        /// <summary>
        /// The text form follows the writer's DateFormatHandling and DateTimeZoneHandling settings.
        /// </summary>
        public static JsonWriter Property(this JsonWriter w, string key, DateTime v)
        {
            w.WritePropertyName(key);
            w.WriteValue(v);
            return w;
        }

        /// <summary>
        /// Delegates to Object after the name, so nested PointI values match the standalone form.
        /// </summary>
        public static JsonWriter Property(this JsonWriter w, string key, PointI v)
        {
            w.WritePropertyName(key);
            return w.Object(v);
        }

        public static JsonWriter Property(this JsonWriter w, string key, Vector2 v)
        {
            w.WritePropertyName(key);
            return w.Object(v);
        }

        public static JsonWriter Property(this JsonWriter w, string key, Vector3 v)
        {
            w.WritePropertyName(key);
            return w.Object(v);
        }

        public static JsonWriter Property(this JsonWriter w, string key, Quaternion v)
        {
            w.WritePropertyName(key);
            return w.Object(v);
        }

        /// <summary>
        /// Chosen over the generic IEnumerable&lt;T&gt; overload for PointI sequences because a
        /// non-generic method wins the tie. [(1,2)] gives "key":[{"x":1,"y":2}], and an empty
        /// collection gives [].
        /// </summary>
        public static JsonWriter Property(this JsonWriter w, string key, IEnumerable<PointI> collection)
        {
            w.WritePropertyName(key);
            w.WriteStartArray();
            foreach (var v in collection)
                w.Object(v);
            w.WriteEndArray();
            return w;
        }

        /// Array of plain values (numbers, strings, bools).
        public static JsonWriter Property<T>(this JsonWriter w, string key, IEnumerable<T> collection)
        {
            w.WritePropertyName(key);
            w.WriteStartArray();
            // Items go through WriteValue(object), which writes primitive-like values only and
            // does not serialize an object's fields.
            foreach (var v in collection)
                w.WriteValue(v);
            w.WriteEndArray();
            return w;
        }

        /// Array of {Key, Value} objects.
        public static JsonWriter Property<TKey, TValue>(this JsonWriter w, string key, IDictionary<TKey, TValue> dict)
        {
            // A Dictionary argument binds here rather than to IEnumerable<T>, because IDictionary
            // is the more specific conversion.
            w.WritePropertyName(key);
            w.WriteStartArray();
            foreach (var kv in dict)
            {
                w.WriteStartObject();
                w.WritePropertyName("Key");
                // Key and Value also go through WriteValue(object), e.g. {1:"a"} gives
                // [{"Key":1,"Value":"a"}].
                w.WriteValue(kv.Key);
                w.WritePropertyName("Value");
                w.WriteValue(kv.Value);
                w.WriteEndObject();
            }
            w.WriteEndArray();
            return w;
        }

        /// Enum by name.
        public static JsonWriter PropertyEnum<T>(this JsonWriter w, string key, T v)
            where T : struct
        {
            // ToString gives the member name, a comma-joined list for a [Flags] combination such
            // as "Read, Write", or digits for an undefined value.
            w.WritePropertyName(key);
            w.WriteValue(v.ToString());
            return w;
        }

        /// Enum by number.
        public static JsonWriter PropertyEnumInt<T>(this JsonWriter w, string key, T v)
            where T : struct
        {
            // Numbers still read correctly after members are renamed, but they change meaning if
            // the values are renumbered.
            w.WritePropertyName(key);
            w.WriteValue(v.Enum32ToInt());
            return w;
        }
        #endregion
    }
}
