/*
 * Looks up types, fields, properties and methods by name through reflection, caches each hit, and
 * uses the results to read, write and invoke members on instances or on static types. Name lookups
 * go through a per-type dictionary before reflection is asked. Get, Set and Invoke resolve a
 * member or method on every call, then throw if nothing matches. A method name containing "(" is
 * read as an overload signature and matched by parameter type names. Plain method names go through
 * GetMethod.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    public class ReflectionCache
    {
        /// <summary>
        /// Covers public and non-public, instance and static members, but without DeclaredOnly or
        /// FlattenHierarchy, so private members declared on a base class are not found through a
        /// derived type.
        /// </summary>
        private const BindingFlags ALL_BIND = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Both comma and space split a signature, so "Int32, String" and "Int32,String" give the
        /// same parameter list.
        /// </summary>
        private static readonly char[] PARAM_SEPARATORS = new char[] { ',', ' ' };
        private Dictionary<string, Type> nameToType = new Dictionary<string, Type>();
        /// <summary>
        /// Keyed by the exact runtime type, so a derived class gets its own cache even when the
        /// member is declared on its base.
        /// </summary>
        private Dictionary<Type, Dictionary<string, MemberInfo>> nameToMemberInType = new Dictionary<Type, Dictionary<string, MemberInfo>>();
        /// <summary>
        /// Shared by FindMethod and both FindOverloadedMethod forms, which keep their entries apart
        /// only by the shape of the key string.
        /// </summary>
        private Dictionary<Type, Dictionary<string, MethodInfo>> nameToMethodInType = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>
        /// Searches every loaded assembly in GetAssemblies order, and the first one that knows the
        /// name wins. Misses are not cached, so an unknown name rescans all assemblies on each
        /// call.
        /// </summary>
        public Type FindType(string typeName)
        {
            Type t = nameToType.GetOrDefault(typeName);
            if (t != null)
                return t;

            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in asms)
            {
                t = a.GetType(typeName, false);
                if (t != null)
                {
                    nameToType[typeName] = t;
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes into the same cache as the one-argument form, so a later FindType(string) returns
        /// this assembly's type for the name.
        /// </summary>
        public Type FindType(Assembly assem, string typeName)
        {
            Type t = nameToType.GetOrDefault(typeName);
            if (t != null && t.Assembly == assem)
                return t;

            t = assem.GetType(typeName, false);
            // A stored null still counts as a miss, because both lookups check for non-null before
            // returning.
            nameToType[typeName] = t; // even if t is null
            return t;
        }

        public MemberInfo FindMember(Type t, string memberName)
        {
            Dictionary<string, MemberInfo> info = nameToMemberInType.GetOrNew(t);
            MemberInfo member = info.GetOrDefault(memberName);
            if (member != null)
                return member;

            // Fields are tried before properties, so a field shadows a property with the same
            // name.
            member = (MemberInfo)t.GetField(memberName, ALL_BIND);
            if (member == null)
                member = (MemberInfo)t.GetProperty(memberName, ALL_BIND);

            if (member != null)
                info[memberName] = member;

            return member;
        }

        public MemberInfo FindMember(object obj, string memberName)
        {
            return FindMember(obj.GetType(), memberName);
        }

        public MemberInfo FindMember<T>(string memberName)
        {
            return FindMember(typeof(T), memberName);
        }

        /// <summary>
        /// Overload choice is made at compile time: a Type passed as a variable of static type
        /// object reaches this instance form, not the static one.
        /// </summary>
        public object Get(object obj, string memberName)
        {
            return Get(obj.GetType(), obj, memberName);
        }

        /// <summary>
        /// The cast unboxes or downcasts, and throws InvalidCastException when the stored value is
        /// not a T.
        /// </summary>
        public T Get<T>(object obj, string memberName)
        {
            return (T)Get(obj.GetType(), obj, memberName);
        }

        /// <summary>
        /// The null target is what makes the private Get read a static member.
        /// </summary>
        public object Get(Type t, string memberName)
        {
            return Get(t, null, memberName);
        }

        public T Get<T>(Type t, string memberName)
        {
            return (T)Get(t, null, memberName);
        }

        public void Set(object obj, string memberName, object value)
        {
            Set(obj.GetType(), obj, memberName, value);
        }

        public void Set<T>(object obj, string memberName, T value)
        {
            Set(obj.GetType(), obj, memberName, value);
        }

        public void Set(Type t, string memberName, object value)
        {
            Set(t, null, memberName, value);
        }

        public void Set<T>(Type t, string memberName, T value)
        {
            Set(t, null, memberName, value);
        }

        public MethodInfo FindMethod(Type t, string methodName)
        {
            Dictionary<string, MethodInfo> info = nameToMethodInType.GetOrNew(t);
            MethodInfo method = info.GetOrDefault(methodName);
            if (method != null)
                return method;

            // GetMethod throws AmbiguousMatchException when several methods share the name, which
            // is why DoInvoke sends bracketed names to FindOverloadedMethod instead.
            method = t.GetMethod(methodName, ALL_BIND);
            if (method != null)
                info[methodName] = method;

            return method;
        }

        public MethodInfo FindMethod(object obj, string methodName)
        {
            return FindMethod(obj.GetType(), methodName);
        }

        public MethodInfo FindMethod<T>(string methodName)
        {
            return FindMethod(typeof(T), methodName);
        }

        /// <summary>
        /// The whole signature string is the cache key, so "Add(Int32,String)" and "Add(Int32,
        /// String)" are cached separately.
        /// </summary>
        public MethodInfo FindOverloadedMethod(Type t, string methodName)
        {
            Dictionary<string, MethodInfo> info = nameToMethodInType.GetOrNew(t);
            MethodInfo method = info.GetOrDefault(methodName);
            if (method != null)
                return method;

            int leftBracketPos = methodName.IndexOf('(');
            int rightBracketPos = methodName.IndexOf(')');
            if (leftBracketPos < 0 || rightBracketPos < 0)
                return null;
            if (rightBracketPos < leftBracketPos)
                return null;

            string name = methodName.Substring(0, leftBracketPos);
            // For "Add(Int32, String)", the brackets are at 3 and 17, name is "Add" and
            // paramString is "Int32, String", which splits into ["Int32","String"]. "Foo()" gives
            // an empty array and matches only a parameterless Foo.
            string paramString = methodName.Substring(leftBracketPos + 1, rightBracketPos - leftBracketPos - 1);
            string[] paramTypeNames = paramString.Split(PARAM_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

            MethodInfo[] methods = t.GetMethods(ALL_BIND);
            // The first method in GetMethods order whose name and parameters match is returned and
            // cached.
            foreach (var m in methods)
            {
                if (m.Name != name)
                    continue;

                if (CompareParameter(m, paramTypeNames))
                {
                    info[methodName] = m;
                    return m;
                }
            }

            return null;
        }

        public MethodInfo FindOverloadedMethod(Type t, string methodName, params Type[] paramTypes)
        {
            Dictionary<string, MethodInfo> info = nameToMethodInType.GetOrNew(t);
            string key = methodName;
            if (paramTypes != null)
                key += "(" + string.Join(",", Array.ConvertAll(paramTypes, p => p == null ? string.Empty : p.FullName)) + ")";
            MethodInfo method = info.GetOrDefault(key);
            if (method != null)
                return method;

            MethodInfo[] methods = t.GetMethods(ALL_BIND);
            foreach (var m in methods)
            {
                if (m.Name != methodName)
                    continue;

                if (CompareParameter(m, paramTypes))
                {
                    info[key] = m;
                    return m;
                }
            }

            return null;
        }

        public object Invoke(Type t, object obj, string methodName, params object[] args)
        {
            return DoInvoke(t, obj, methodName, args);
        }

        public object Invoke(object obj, string methodName, params object[] args)
        {
            return DoInvoke(obj.GetType(), obj, methodName, args);
        }

        public T Invoke<T>(object obj, string methodName, params object[] args)
        {
            return (T)DoInvoke(obj.GetType(), obj, methodName, args);
        }

        public object Invoke(Type t, string methodName, params object[] args)
        {
            return DoInvoke(t, null, methodName, args);
        }

        public T Invoke<T>(Type t, string methodName, params object[] args)
        {
            return (T)DoInvoke(t, null, methodName, args);
        }

        private object Get(Type t, object obj, string memberName)
        {
            MemberInfo info = FindMember(t, memberName);
            if (info == null)
                throw new Exception("No such member: " + t.FullName + "." + memberName);

            return info.GetValue(obj);
        }

        private void Set(Type t, object obj, string memberName, object value)
        {
            MemberInfo info = FindMember(t, memberName);
            if (info == null)
                throw new Exception("No such member: " + t.FullName + "." + memberName);

            info.SetValue(obj, value);
        }

        private object DoInvoke(Type t, object obj, string methodName, object[] args)
        {
            // Any "(" marks an overload signature. Otherwise the bare name must be unique on the
            // type.
            bool overloaded = methodName.IndexOf('(') != -1;
            MethodInfo method = overloaded ? FindOverloadedMethod(t, methodName) : FindMethod(t, methodName);
            if (method == null)
                throw new Exception("No such method: " + t.FullName + "." + methodName + (overloaded ? string.Empty : "()"));

            // A null obj invokes a static method. The args count and types must fit the matched
            // signature.
            return method.Invoke(obj, args);
        }

        private bool CompareParameter(MethodInfo info, string[] paramTypeNames)
        {
            ParameterInfo[] paramInfo = info.GetParameters();
            if (paramInfo.Length != paramTypeNames.Length)
                return false;

            for (int i = 0; i < paramInfo.Length; i++)
            {
                ParameterInfo p = paramInfo[i];
                string paramTypeName = paramTypeNames[i];

                // A parameter passes if its short type name (for example "Int32") or the spelling
                // from GetCodableName(null) equals the given name. Either one is enough.
                bool bPass = p.ParameterType.Name == paramTypeName;

                if (p.ParameterType.GetCodableName(null) == paramTypeName)
                    bPass = true;

                if(!bPass)
                {
                    return false;
                }
            }

            return true;
        }

        private bool CompareParameter(MethodInfo info, Type[] paramTypes)
        {
            ParameterInfo[] paramInfo = info.GetParameters();
            if (paramInfo.Length != paramTypes.Length)
                return false;

            for (int i = 0; i < paramInfo.Length; i++)
            {
                ParameterInfo p = paramInfo[i];
                Type paramType = paramTypes[i];

                // Types must match exactly, so a base class or interface type does not match a
                // derived parameter type.
                if (p.ParameterType != paramType)
                    return false;
            }

            return true;
        }
    }
}
