/*
 * Builds and caches, per type, the list of instance fields that KeyValueLine serializes, along
 * with whether every one of their types is supported by StringConv. GetClassInfo checks the cache
 * and, on a miss, creates the entry while holding the same lock. Two threads therefore cannot both
 * add the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melvezo
{
    public class KeyValueLineParser
    {
        public class ClassInfo
        {
            public Type Type;
            public List<FieldInfo> Fields;
            public bool IsSerializable;
        }

        public static KeyValueLineParser.ClassInfo GetClassInfo(Type type)
        {
            lock (lockObj)
            {
                return (ClassInfoes.GetOrDefault(type) ?? CreateClassInfo(type));
            }
        }

        public static bool IsValidString(string str)
        {
            if (str.IsNullOrEmpty())
            {
                return true;
            }

            int index = str.IndexOfAny(INVALID_CHARS);
            return (index == -1);
        }

        static KeyValueLineParser.ClassInfo CreateClassInfo(Type type)
        {
            ClassInfo info = new ClassInfo();
            info.Type = type;
            info.Fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();
            // All returns true for an empty list, so a type with no instance fields counts as
            // serializable.
            info.IsSerializable = info.Fields.All((fi) => StringConv.IsSupported(fi.FieldType));

            ClassInfoes.Add(info.Type, info);
            return info;
        }

        public readonly static char[] INVALID_CHARS = new char[] { ',', '=' };

        public static Dictionary<Type, ClassInfo> ClassInfoes = new Dictionary<Type, ClassInfo>();

        static object lockObj = new object();
    }
}
