// Part of the UnityEngine stand-in (no Unity counterpart): fills an object's serialized fields (public or [SerializeField]) from JSON, by Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        public static void Populate(object target, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object)
                return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && json.TryGetProperty(f.Name, out var value))
                        f.SetValue(target, Read(value, f.FieldType));
        }

        static object Read(JsonElement value, Type type)
        {
            // Fields holding a UnityEngine.Object are always left null or default, whatever the
            // JSON holds, where Unity would link them to the referenced asset.
            if (value.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(type))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            if (type.IsEnum)
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
                return JsonSerializer.Deserialize(value.GetRawText(), type);
            if (type.IsArray) {
                var items = ReadItems(value, type.GetElementType());
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (var i = 0; i < items.Count; ++i)
                    array.SetValue(items[i], i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in ReadItems(value, type.GetGenericArguments()[0]))
                    list.Add(item);
                return list;
            }
            // Any nested class or struct is filled here with or without [Serializable], which
            // Unity requires before it serializes one.
            var obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            Populate(obj, value);
            return obj;
        }

        static List<object> ReadItems(JsonElement value, Type elementType)
        {
            var items = new List<object>();
            if (value.ValueKind == JsonValueKind.Array)
                foreach (var e in value.EnumerateArray())
                    items.Add(Read(e, elementType));
            return items;
        }
    }
}
