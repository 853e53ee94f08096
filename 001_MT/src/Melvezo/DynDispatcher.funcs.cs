/*
 * Dispatches calls by method name to handler methods marked with DynDispatchAttribute on a context
 * object or type, choosing the handler from the runtime types of one or two arguments.
 * DynDispatcher reflects over the context type once into cached ClassInfo records. During Setup it
 * binds the handlers that fit an instance or a static context into delegates. At dispatch time it
 * builds a TypeList of the argument types, falls back to a depth-first search over each argument's
 * type, interfaces and base classes, and caches both hits and misses. GeneralDelegate maps methods
 * and delegate types to the matching Func or Action type, and the GenericDispatcher classes bind
 * one method name keyed by exact compile-time argument types, allowing out arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Melvezo
{
    /// <summary>
    /// Setup must run before any Dispatch or IsHandlerExist call, because both read
    /// contextClassInfo and handlerInfoToDg, which only Setup fills.
    /// </summary>
    public class DynDispatcher
    {
        /// <summary>
        /// One reflected handler method: its parameter TypeList, return type and the Func/Action
        /// type used to bind it. An instance with a null Method is also stored in TlToHandler as a
        /// "searched, nothing found" marker.
        /// </summary>
        class HandlerInfo
        {
            public MethodInfo Method;
            public int ArgCount;
            /// <summary>
            /// Taken from the declared parameters and used as the key under which the handler is
            /// first registered in TlToHandler; exact-match checks compare it with the requested
            /// TypeList.
            /// </summary>
            public TypeList ArgTypes;
            public Type RetType;
            /// <summary>
            /// The general Func/Action type from GeneralDelegate for this method, e.g. a method
            /// bool F(Foo) gives Func&lt;Foo, bool&gt;.
            /// </summary>
            public Type DgType;
        }

        /// <summary>
        /// All handlers that share one method name on a class; overloads differ only by parameter
        /// types.
        /// </summary>
        class MethodNameInfo
        {
            public List<HandlerInfo> HandlerInfos = new List<HandlerInfo>();
            /// <summary>
            /// Holds three kinds of entries: declared handlers under their own ArgTypes, cached
            /// search results under another argument TypeList, and empty HandlerInfo markers for
            /// TypeLists already searched without success. The first two point to a handler whose
            /// ArgTypes differ only for cached results.
            /// </summary>
            public Dictionary<TypeList, HandlerInfo> TlToHandler = new Dictionary<TypeList, HandlerInfo>();
        }

        class ClassInfo
        {
            public Type Type;
            /// <summary>
            /// Types an argument of this class may be matched as, in search order: the type itself,
            /// then its interfaces, then base classes nearest first.
            /// </summary>
            public List<Type> CastedTypes = new List<Type>();
            public Dictionary<string, MethodNameInfo> MethodNameInfos = new Dictionary<string, MethodNameInfo>();
        }

        /// <summary>
        /// Cache of TypeLists and ClassInfos reached through the static storageTls slot rather than
        /// through this instance, so Setup never resets it.
        /// </summary>
        class Storage
        {
            public TypeListDepot TlDepot = new TypeListDepot();
            public Dictionary<Type, ClassInfo> ClassInfos = new Dictionary<Type, ClassInfo>();
        }

        /// <summary>
        /// Null until Setup runs; IsInitialized tests exactly this.
        /// </summary>
        public Type ContextType;
        /// <summary>
        /// Null when Setup was given a Type, which restricts binding to static handlers.
        /// </summary>
        public object Context;
        /// <summary>
        /// ClassInfo of ContextType; all name lookups in FindHandler and IsHandlerExist start here.
        /// </summary>
        ClassInfo contextClassInfo;

        TlsCached<Storage> storageCache = new TlsCached<Storage>(storageTls);

        /// <summary>
        /// Only handlers whose static-ness fits the current Context get an entry, so FindHandler
        /// uses membership here to reject handlers that were found but not bound.
        /// </summary>
        Dictionary<HandlerInfo, Delegate> handlerInfoToDg = new Dictionary<HandlerInfo, Delegate>();

        static TlsSlot<Storage> storageTls = new TlsSlot<Storage>();

        public DynDispatcher()
        {

        }

        public DynDispatcher(object context)
        {
            Setup(context);
        }

        public bool IsInitialized { get { return ContextType != null; } }

        /// <summary>
        /// Accepts either an instance or a Type; passing null throws NullReferenceException at
        /// context.GetType().
        /// </summary>
        public void Setup(object context)
        {
            // A Type argument means a static context: Context stays null and only static handlers
            // are bound below.
            if (context is Type)
            {
                ContextType = context as Type;
                Context = null;
            }
            else
            {
                ContextType = context.GetType();
                Context = context;
            }

            // Cleared so calling Setup again with another context drops delegates bound to the
            // previous one; the ClassInfo caches in Storage persist.
            handlerInfoToDg.Clear();
            contextClassInfo = GetClassInfo(ContextType);

            foreach (var pMnToMnInfo in contextClassInfo.MethodNameInfos)
            {
                MethodNameInfo mnInfo = pMnToMnInfo.Value;
                foreach (HandlerInfo hInfo in mnInfo.HandlerInfos)
                {
                    // Skips static handlers when there is an instance and instance handlers when
                    // there is none: IsStatic true with Context non-null gives true ^ false,
                    // IsStatic false with Context null gives false ^ true.
                    if (hInfo.Method.IsStatic ^ Context == null)
                        continue;

                    // Context is the bound target; for a static method it is null, which
                    // CreateDelegate accepts for open static binding.
                    Delegate rawDg = Delegate.CreateDelegate(hInfo.DgType, Context, hInfo.Method, false);
                    Delegate dg;
                    // Dispatch later casts the stored delegate to Action<object>, Func<object,
                    // TRet>, Action<object, object> or Func<object, object, TRet>, so the wrapper
                    // chosen here by argument count and void return must have that shape.
                    if (hInfo.ArgCount == 1)
                        dg = (hInfo.RetType == typeof(void) ?
                            ArgCasterMaker.MakeArg1BindAction(rawDg) : ArgCasterMaker.MakeArg1BindFunc(rawDg) as Delegate);
                    else
                        dg = (hInfo.RetType == typeof(void) ?
                            ArgCasterMaker.MakeArg2BindAction(rawDg) : ArgCasterMaker.MakeArg2BindFunc(rawDg) as Delegate);

                    handlerInfoToDg.Add(hInfo, dg);
                }
            }
        }

        /// <summary>
        /// These public overloads only build a TypeList from the arguments or from given types and
        /// forward to the private IsHandlerExist; the non-generic ones require a void return type,
        /// the generic ones require exactly TRet.
        /// </summary>
        public bool IsHandlerExist(string methodName, object arg1, bool exactMatch = false)
        {
            // Matching uses the runtime type, and a null arg1 throws NullReferenceException here.
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType());
            return IsHandlerExist(methodName, tl, typeof(void), exactMatch);
        }

        public bool IsHandlerExist(string methodName, Type arg1Type, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1Type);
            return IsHandlerExist(methodName, tl, typeof(void), exactMatch);
        }

        public bool IsHandlerExist<TRet>(string methodName, object arg1, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType());
            return IsHandlerExist(methodName, tl, typeof(TRet), exactMatch);
        }

        public bool IsHandlerExist<TRet>(string methodName, Type arg1Type, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1Type);
            return IsHandlerExist(methodName, tl, typeof(TRet), exactMatch);
        }

        public bool IsHandlerExist(string methodName, object arg1, object arg2, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType(), arg2.GetType());
            return IsHandlerExist(methodName, tl, typeof(void), exactMatch);
        }

        public bool IsHandlerExist(string methodName, Type arg1Type, Type arg2Type, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1Type, arg2Type);
            return IsHandlerExist(methodName, tl, typeof(void), exactMatch);
        }

        public bool IsHandlerExist<TRet>(string methodName, object arg1, object arg2, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType(), arg2.GetType());
            return IsHandlerExist(methodName, tl, typeof(TRet), exactMatch);
        }

        public bool IsHandlerExist<TRet>(string methodName, Type arg1Type, Type arg2Type, bool exactMatch = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1Type, arg2Type);
            return IsHandlerExist(methodName, tl, typeof(TRet), exactMatch);
        }

        // Dispatch
        public void Dispatch
            (string methodName, object arg1, bool throwOnNotFound = false)
        {
            // The runtime type of arg1 picks the handler, so a Dog passed as object can still
            // reach a handler taking Animal through the cast search.
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType());
            HandlerInfo h = FindHandler(methodName, tl);
            // A handler found by argument types but returning something other than void counts as
            // not found; no other overload is tried.
            if (h == null || h.RetType != typeof(void))
            {
                ErrorDispatchFailed(throwOnNotFound, methodName, typeof(void), tl);
                return;
            }

            // Relies on the Setup wrapper for one-argument void handlers being an Action<object>.
            Action<object> dg = handlerInfoToDg[h] as Action<object>;
            dg(arg1);
        }

        public void Dispatch
            (string methodName, object arg1, object arg2,  bool throwOnNotFound = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType(), arg2.GetType());
            HandlerInfo h = FindHandler(methodName, tl);
            if (h == null || h.RetType != typeof(void))
            {
                ErrorDispatchFailed(throwOnNotFound, methodName, typeof(void), tl);
                return;
            }

            Action<object, object> dg = handlerInfoToDg[h] as Action<object, object>;
            dg(arg1, arg2);
        }

        public TRet Dispatch<TRet>
            (string methodName, object arg1, bool throwOnNotFound = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType());
            HandlerInfo h = FindHandler(methodName, tl);
            // The return type must match TRet exactly, so a handler returning int does not satisfy
            // Dispatch<object>.
            if (h == null || h.RetType != typeof(TRet))
            {
                ErrorDispatchFailed(throwOnNotFound, methodName, typeof(TRet), tl);
                // Without throwOnNotFound, failure is silent and the caller gets default(TRet),
                // which cannot be told apart from a handler that returned the default.
                return default(TRet);
            }

            Func<object, TRet> dg = handlerInfoToDg[h] as Func<object, TRet>;
            return dg(arg1);
        }

        public TRet Dispatch<TRet>
            (string methodName, object arg1, object arg2, bool throwOnNotFound = false)
        {
            TypeList tl = GetStorage().TlDepot.Get(arg1.GetType(), arg2.GetType());
            HandlerInfo h = FindHandler(methodName, tl);
            if (h == null || h.RetType != typeof(TRet))
            {
                ErrorDispatchFailed(throwOnNotFound, methodName, typeof(TRet), tl);
                return default(TRet);
            }

            Func<object, object, TRet> dg = handlerInfoToDg[h] as Func<object, object, TRet>;
            return dg(arg1, arg2);
        }

        /// <summary>
        /// Returns the shared Storage, creating it on first use.
        /// </summary>
        Storage GetStorage()
        {
            return storageCache.GetOrNew();
        }

        /// <summary>
        /// Reflects over a type once and caches the result in Storage; later calls for the same
        /// type return the cached ClassInfo. It is also called for every argument type during
        /// SearchHandler, so argument types get ClassInfos too.
        /// </summary>
        ClassInfo GetClassInfo(Type t)
        {
            Storage s = GetStorage();
            ClassInfo classInfo = s.ClassInfos.GetOrDefault(t);
            if (classInfo == null)
            {
                classInfo = new ClassInfo();
                classInfo.Type = t;
                FindCastedTypes(classInfo);

                // Includes non-public and static methods; GetMethods with these flags also returns
                // inherited public and protected methods, though not private ones of base classes.
                BindingFlags bindFlag = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic;
                foreach (MethodInfo mi in t.GetMethods(bindFlag))
                {
                    DynDispatchAttribute attr = mi.GetAttribute<DynDispatchAttribute>(false);
                    if (attr == null)
                        continue;

                    ParameterInfo[] paramInfos = mi.GetParameters();
                    // Handlers with zero parameters or more than three are logged and skipped
                    // rather than rejected with an exception.
                    if (paramInfos.Length < 1 || 3 < paramInfos.Length)
                    {
                        LogSystem.Error("[DynDispatch] method have more than 3 parameter: " + mi.DumpString());
                        continue;
                    }

                    HandlerInfo info = new HandlerInfo();
                    info.Method = mi;
                    info.ArgCount = paramInfos.Length;
                    info.ArgTypes = s.TlDepot.Get(paramInfos);
                    info.RetType = mi.ReturnType;
                    // Throws for methods with more than four parameters or out parameters, both
                    // impossible after the count check only in the first case.
                    info.DgType = GeneralDelegate.GetGeneralType(mi);

                    string mName = mi.Name;
                    // GetOrNew creates the per-name entry on first sight, so overloads of one name
                    // share a MethodNameInfo.
                    MethodNameInfo mni = classInfo.MethodNameInfos.GetOrNew(mName);
                    mni.HandlerInfos.Add(info);
                    // Dictionary.Add throws ArgumentException if two attributed methods of the
                    // same name have identical parameter TypeLists.
                    mni.TlToHandler.Add(info.ArgTypes, info);
                }

                // Added only after the scan finishes, so a failure during reflection leaves no
                // half-filled ClassInfo cached.
                s.ClassInfos.Add(classInfo.Type, classInfo);
            }

            return classInfo;
        }

        /// <summary>
        /// Example: class B : A, IX gives [B, IX, A, object]; an interface gives itself and its
        /// inherited interfaces.
        /// </summary>
        void FindCastedTypes(ClassInfo classInfo)
        {
            Type t = classInfo.Type;
            classInfo.CastedTypes.Add(t);
            classInfo.CastedTypes.AddRange(t.GetInterfaces());

            // Value types keep only themselves and their interfaces; ValueType and object are
            // never added, so a struct argument cannot match an object handler.
            if (!t.IsValueType)
            {
                // Walks the inheritance chain, adding each base until one has no base, which ends
                // at object.
                for (Type b = t; b.BaseType != null; b = b.BaseType)
                {
                    classInfo.CastedTypes.Add(b.BaseType);
                }
            }
        }

        /// <summary>
        /// Unlike FindHandler, this does not consult handlerInfoToDg, so it reports handlers
        /// declared on the context type whether or not Setup bound them for the current Context.
        /// </summary>
        bool IsHandlerExist(string methodName, TypeList tl, Type retType, bool exactMatch)
        {
            MethodNameInfo methodNameInfo = contextClassInfo.MethodNameInfos.GetOrDefault(methodName);
            if (methodNameInfo == null)
                return false;

            HandlerInfo h = methodNameInfo.TlToHandler.GetOrDefault(tl);
            // Exact mode never searches; it only accepts a declared handler whose own ArgTypes
            // equal tl, which rejects both cached cast matches and empty markers (whose ArgTypes
            // are null).
            if (exactMatch)
            {
                if (h == null)
                    return false;
                return h.ArgTypes == tl && h.RetType == retType;
            }

            // Non-exact mode may run the cast search, which also fills the cache as a side effect.
            if (h == null)
            {
                h = MatchArgTypes(methodNameInfo, tl);
            }

            // The Method check filters out the empty marker entries that record failed searches.
            return h != null && h.Method != null && h.RetType == retType;
        }

        /// <summary>
        /// Hit: return the cached or declared handler. Miss: search cast combinations; if nothing
        /// fits, store an empty HandlerInfo under tl so later calls with the same argument types
        /// skip the search and get null.
        /// </summary>
        HandlerInfo MatchArgTypes(MethodNameInfo methodNameInfo, TypeList tl)
        {
            // matching order: down cast > super cast (esp. interface)
            HandlerInfo h = methodNameInfo.TlToHandler.GetOrDefault(tl);
            if (h == null)
            {
                Storage store = GetStorage();
                List<Type> tlBuffer = new List<Type>();
                if (SearchHandler(methodNameInfo, tl, store, tlBuffer, ref h))
                    return h;

                // Negative cache entry; its null Method is what every lookup checks to mean "no
                // handler".
                h = new HandlerInfo();
                methodNameInfo.TlToHandler.Add(tl, h);
            }

            return h.Method != null ? h : null;
        }

        /// <summary>
        /// Depth-first over the Cartesian product of each argument's CastedTypes, building one
        /// candidate TypeList in tlBuffer. Earlier arguments vary slowest: with casts [B, IX, A,
        /// object] and [C, object], tries (B,C), (B,object), (IX,C), (IX,object), (A,C) and so on,
        /// taking the first that has a handler.
        /// </summary>
        bool SearchHandler(MethodNameInfo methodNameInfo, TypeList tl,
            Storage s, List<Type> tlBuffer, ref HandlerInfo h)
        {
            int depth = tlBuffer.Count;
            // A full candidate is built once tlBuffer holds one type per argument.
            if (depth == tl.Count)
            {
                TypeList tl2 = s.TlDepot.Get(tlBuffer);
                // The candidate may hit a declared handler, an earlier cached result or an empty
                // marker; only an entry with a Method counts.
                h = methodNameInfo.TlToHandler.GetOrDefault(tl2);
                if (h != null && h.Method != null)
                {
                    // Caches the result under the original runtime TypeList so the next dispatch
                    // with the same types is a single dictionary hit.
                    methodNameInfo.TlToHandler.Add(tl, h); // HandlerInfo != null Set, Notfound uses MethodInfo == null
                    return true;
                }
                return false;
            }

            // GetClassInfo is used here only for its CastedTypes, so each argument type gets a
            // ClassInfo on first use.
            ClassInfo ci = GetClassInfo(tl[depth]);
            foreach (Type t in ci.CastedTypes)
            {
                tlBuffer.Add(t);
                if (SearchHandler(methodNameInfo, tl, s, tlBuffer, ref h))
                {
                    return true;
                }
                // Backtracks so the buffer again holds only the types for earlier positions before
                // trying the next cast.
                tlBuffer.RemoveLast();
            }

            return false;
        }

        /// <summary>
        /// Returns null when the name is unknown, no handler matches, or the matching handler was
        /// skipped by Setup because it is static under an instance context or the reverse.
        /// </summary>
        HandlerInfo FindHandler(string methodName, TypeList tl)
        {
            MethodNameInfo methodNameInfo = contextClassInfo.MethodNameInfos.GetOrDefault(methodName);
            if (methodNameInfo == null)
                return null;

            HandlerInfo h = MatchArgTypes(methodNameInfo, tl);
            return h != null && handlerInfoToDg.ContainsKey(h) ? h : null;
        }

        /// <summary>
        /// Does nothing unless throwOnNotFound is set; the message lists the expected return type,
        /// the method name and the argument type names separated by ", " in parentheses.
        /// </summary>
        void ErrorDispatchFailed(bool throwOnNotFound, string methodName, Type retType, TypeList tl)
        {
            if (!throwOnNotFound)
                return;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("No proper method for: {0} {1}(", retType.GetCodableName(), methodName);

            for (int i = 0; i < tl.Count; i++)
            {
                sb.Append(tl[i].GetCodableName());
                if (i != tl.Types.Length - 1)
                    sb.Append(", ");
            }
            sb.Append(")");

            throw new Exception(sb.ToString());
        }
    }

    /// <summary>
    /// Looks up one method of T by name with the given binding flags and invokes it through
    /// reflection, packing typed arguments into an object array.
    /// </summary>
    public class DynMethod
    {
        public const BindingFlags DEFAULT_BIND =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic;

        public MethodInfo Method;
        public BindingFlags Flags;

        public static DynMethod Create<T>(string name, BindingFlags flags = DEFAULT_BIND)
        {
            DynMethod dynMethod = new DynMethod();
            dynMethod.Flags = flags;

            // GetMethod returns null when nothing matches, so a DynMethod with a null Method can
            // still be returned; only an exception, such as an ambiguous match among overloads,
            // gives null.
            try
            {
                dynMethod.Method = typeof(T).GetMethod(name, flags);
            }
            catch (Exception)
            {
                return null;
            }

            return dynMethod;
        }

        public object Invoke(object obj, object[] parameters)
        {
            return Method.Invoke(obj, parameters);
        }

        /// <summary>
        /// Each typed overload boxes its arguments into a new object[] for MethodInfo.Invoke.
        /// </summary>
        public object Invoke<T1>(object obj, T1 arg1)
        {
            return Method.Invoke(obj, new object[] { arg1 });
        }

        public object Invoke<T1, T2>(object obj, T1 arg1, T2 arg2)
        {
            return Method.Invoke(obj, new object[] { arg1, arg2 });
        }

        public object Invoke<T1, T2, T3>(object obj, T1 arg1, T2 arg2, T3 arg3)
        {
            return Method.Invoke(obj, new object[] { arg1, arg2, arg3 });
        }
    }

    /// <summary>
    /// Maps a method or a delegate type to the equivalent Func or Action type with up to four
    /// parameters, caching results in the static cacheSlot.
    /// </summary>
    public class GeneralDelegate
    {
        public class Info
        {
            public Type RawType;
            public Type GeneralDgType;
            public List<Type> ArgTypes;
            public Type RetType;

            /// <summary>
            /// True when the described delegate type is already the Func/Action form; for Infos
            /// created from a MethodInfo it is always true, since they describe the general type
            /// itself.
            /// </summary>
            public bool IsGeneralType { get { return RawType == GeneralDgType; } }
            public int ArgCount { get { return ArgTypes.Count; } }
            public bool IsAction { get { return RetType == typeof(void); } }
            public bool IsFunc { get { return RetType != typeof(void); } }
        }

        class Cache
        {
            public Dictionary<Type, Info> TypeToInfo = new Dictionary<Type, Info>();
            /// <summary>
            /// First level of the MethodInfo path: method to general type, then TypeToInfo gives
            /// the Info for that type.
            /// </summary>
            public Dictionary<MethodInfo, Type> MethodInfoToGeneralDgType = new Dictionary<MethodInfo, Type>();
        }

        static TlsSlot<Cache> cacheSlot = new TlsSlot<Cache>();

        public static Info GetInfo(Type t)
        {
            return GetOrCreateInfo(GetCache(), t);
        }

        public static Info GetInfo(object dg)
        {
            return GetOrCreateInfo(GetCache(), dg.GetType());
        }

        public static Info GetInfo(MethodInfo mi)
        {
            Cache cache = GetCache();
            return GetOrCreateInfoFromMethodInfo(cache, mi);
        }

        public static Type GetGeneralType(MethodInfo mi)
        {
            Cache cache = GetCache();
            Info info = GetOrCreateInfoFromMethodInfo(cache, mi);
            return info.GeneralDgType;
        }

        /// <summary>
        /// Returns the open generic definition for Func or Action with 0 to 4 parameters;
        /// zero-parameter Action is the non-generic type. Any other count throws.
        /// </summary>
        public static Type GetGenericDefType(bool hasRet, int argCount)
        {
            if (hasRet)
            {
                switch (argCount)
                {
                    case 0: return typeof(Func<>);
                    case 1: return typeof(Func<,>);
                    case 2: return typeof(Func<,,>);
                    case 3: return typeof(Func<,,,>);
                    case 4: return typeof(Func<,,,,>);
                }
            }
            else
            {
                switch (argCount)
                {
                    case 0: return typeof(Action);
                    case 1: return typeof(Action<>);
                    case 2: return typeof(Action<,>);
                    case 3: return typeof(Action<,,>);
                    case 4: return typeof(Action<,,,>);
                }
            }

            throw new Exception("Unsupported parameter count");
        }

        static Cache GetCache()
        {
            return cacheSlot.GetOrNew<Cache>();
        }

        /// <summary>
        /// Reads the parameter and return types from the delegate's Invoke method and caches the
        /// Info by the delegate type.
        /// </summary>
        static Info GetOrCreateInfo(Cache cache, Type t)
        {
            Info info = cache.TypeToInfo.GetOrDefault(t);
            if (info != null)
                return info;

            // Rejects non-delegate types; typeof(Delegate) itself also fails, since a type is not
            // a subclass of itself.
            if (!t.IsSubclassOf(typeof(Delegate)))
                throw new Exception("Type should be delegate");

            info = new Info();
            info.RawType = t;

            MethodInfo mi = t.GetMethod("Invoke");
            ParameterInfo[] paramInfos = mi.GetParameters();
            if (4 < paramInfos.Length)
                throw new Exception("5 or more parameters unsupported");

            info.ArgTypes = new List<Type>();
            foreach (var pi in paramInfos)
                info.ArgTypes.Add(pi.ParameterType);

            info.RetType = mi.ReturnType;
            // Example: a delegate bool D(int, string) yields Func<int, string, bool>.
            info.GeneralDgType = DecideGeneralDgType(info.ArgTypes, info.RetType);

            cache.TypeToInfo.Add(info.RawType, info);
            return info;
        }

        static Type DecideGeneralDgType(List<Type> argTypes, Type retType)
        {
            bool hasRet = retType != typeof(void);
            Type genericDef = GetGenericDefType(hasRet, argTypes.Count);
            if (hasRet)
            {
                switch (argTypes.Count)
                {
                    // Func puts the return type last among its generic arguments, after the
                    // parameter types.
                    case 0: return genericDef.MakeGenericType(retType);
                    case 1: return genericDef.MakeGenericType(argTypes[0], retType);
                    case 2: return genericDef.MakeGenericType(argTypes[0], argTypes[1], retType);
                    case 3: return genericDef.MakeGenericType(argTypes[0], argTypes[1], argTypes[2], retType);
                    case 4: return genericDef.MakeGenericType(argTypes[0], argTypes[1], argTypes[2], argTypes[3], retType);
                }
            }
            else
            {
                switch (argTypes.Count)
                {
                    // Action with no parameters is already closed, so no MakeGenericType call.
                    case 0: return genericDef;
                    case 1: return genericDef.MakeGenericType(argTypes.ToArray());
                    case 2: return genericDef.MakeGenericType(argTypes.ToArray());
                    case 3: return genericDef.MakeGenericType(argTypes.ToArray());
                    case 4: return genericDef.MakeGenericType(argTypes.ToArray());
                }
            }

            throw new Exception("Unreachable");
        }

        /// <summary>
        /// Both cache levels are filled on first call, so later calls for the same MethodInfo are
        /// two dictionary lookups.
        /// </summary>
        static Info GetOrCreateInfoFromMethodInfo(Cache cache, MethodInfo mi)
        {
            Type generalDgType = cache.MethodInfoToGeneralDgType.GetOrDefault(mi);
            if (generalDgType == null)
            {
                generalDgType = DecideGeneralDgType(mi);
                cache.MethodInfoToGeneralDgType.Add(mi, generalDgType);
            }
            return GetOrCreateInfo(cache, generalDgType);
        }

        /// <summary>
        /// Same mapping as the List overload, but read straight from the method's parameters.
        /// </summary>
        static Type DecideGeneralDgType(MethodInfo mi)
        {
            ParameterInfo[] paramInfos = mi.GetParameters();
            if (4 < paramInfos.Length)
                throw new Exception("5 or more parameters unsupported");
            // Parameters marked out are rejected here before they reach MakeGenericType.
            if (paramInfos.Any(p => p.IsOut))
                throw new Exception("out/ref modifier not unsupported");

            Type retType = mi.ReturnType;
            bool hasRet = retType != typeof(void);
            Type genericDef = GetGenericDefType(hasRet, paramInfos.Length);
            if (hasRet)
            {
                switch (paramInfos.Length)
                {
                    case 0: return genericDef.MakeGenericType(retType);
                    case 1: return genericDef.MakeGenericType(paramInfos[0].ParameterType, retType);
                    case 2: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType, retType);
                    case 3: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType, paramInfos[2].ParameterType, retType);
                    case 4: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType, 
                        paramInfos[2].ParameterType, paramInfos[3].ParameterType, retType);
                }
            }
            else
            {
                switch (paramInfos.Length)
                {
                    case 0: return genericDef;
                    case 1: return genericDef.MakeGenericType(paramInfos[0].ParameterType);
                    case 2: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType);
                    case 3: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType, paramInfos[2].ParameterType);
                    case 4: return genericDef.MakeGenericType(paramInfos[0].ParameterType, paramInfos[1].ParameterType, 
                        paramInfos[2].ParameterType, paramInfos[3].ParameterType);
                }
            }

            throw new Exception("Unreachable");
        }
    }

    /// <summary>
    /// Binds handlers of one method name and return type on a context, keyed by the exact type of
    /// their single parameter. Lookups do not fall back to base types or interfaces, unlike
    /// DynDispatcher, and the key comes from the compile-time T1 at dispatch, not the runtime type.
    /// </summary>
    public abstract class GenericDispatcherArg1Base : GenericDispatcherBase
    {
        protected string MethodName;
        protected Type RetType;
        /// <summary>
        /// Parameter type, with any by-ref stripped, to the bound delegate.
        /// </summary>
        protected Dictionary<Type, Delegate> Arg1ToDg = new Dictionary<Type, Delegate>();

        public bool IsHandlerExist(Type arg1Type)
        {
            return Arg1ToDg.GetOrDefault(arg1Type) != null;
        }

        /// <summary>
        /// Clearing before the scan makes repeated Setup calls replace, not merge, the earlier
        /// bindings.
        /// </summary>
        protected void Setup(string methodName, Type retType, bool isArg1Out, object context)
        {
            SetupContext(context);

            MethodName = methodName;
            RetType = retType;

            Arg1ToDg.Clear();

            foreach (var pSigToInfo in ContextClassInfo.SigToHandler)
            {
                HandlerInfo info = pSigToInfo.Value;
                MethodSignature sig = info.Signature;
                // Keeps a handler only if it is static with a null Context or instance with a
                // non-null one, has the configured name and exact return type, takes one
                // parameter, and its by-ref state equals isArg1Out.
                if ((info.Method.IsStatic ^ Context != null) &&
                    info.Method.Name == MethodName &&
                    info.RetType == RetType &&
                    sig.ArgCount == 1 &&
                    sig[0].IsByRef == isArg1Out)
                {
                    // An out parameter's type is the by-ref form, e.g. Int32&, so it is unwrapped
                    // to Int32 to match typeof(T1) at dispatch.
                    Type argType = sig[0];
                    if (argType.IsByRef)
                        argType = argType.GetElementType();

                    Delegate dg = Delegate.CreateDelegate(info.DgType, Context, info.Method, false);
                    // Dictionary.Add throws if two qualifying handlers reduce to the same
                    // parameter type.
                    Arg1ToDg.Add(argType, dg);
                }
            }
        }

        /// <summary>
        /// Returns null on a miss unless throwOnNotFound asks for an exception via
        /// ThrowNoProperMethod.
        /// </summary>
        protected Delegate Find(Type t, bool throwOnNotFound)
        {
            Delegate dg;
            if (Arg1ToDg.TryGetValue(t, out dg))
                return dg;

            if (throwOnNotFound)
                ThrowNoProperMethod(RetType, MethodName, new Type[] { t });

            return null;
        }
    }

    /// <summary>
    /// Binds void handlers taking one normal argument; Setup returns this so construction and setup
    /// can be chained.
    /// </summary>
    public class GenericDispatcherArg1 : GenericDispatcherArg1Base
    {
        public GenericDispatcherArg1 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), false, context);
            return this;
        }

        public void Dispatch<T1>(T1 arg1, bool throwOnNotFound = false)
        {
            // typeof(T1) is the static type at the call site, so passing a Dog typed as Animal
            // looks up the Animal handler.
            Delegate dg = Find(typeof(T1), throwOnNotFound);
            if (dg == null)
                return;

            Action<T1> action = dg as Action<T1>;
            action(arg1);
        }
    }

    public class GenericDispatcherArg1Out1 : GenericDispatcherArg1Base
    {
        public GenericDispatcherArg1Out1 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), true, context);
            return this;
        }

        /// <summary>
        /// Binds and calls void handlers whose single parameter is out.
        /// </summary>
        public void Dispatch<T1>(out T1 arg1, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), throwOnNotFound);
            if (dg == null)
            {
                // The language requires an out parameter to be assigned on every return path, so
                // the not-found path still fills arg1 before returning.
                DefaultValue.Set<T1>(out arg1);
                return;
            }

            ActionOut1<T1> action = dg as ActionOut1<T1>;
            action(out arg1);
        }
    }

    public class GenericDispatcherArg1<TRet> : GenericDispatcherArg1Base
    {
        public GenericDispatcherArg1<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), false, context);
            return this;
        }

        /// <summary>
        /// Binds handlers returning exactly TRet with one normal argument; on a miss the value
        /// returned comes from DefaultValue&lt;TRet&gt;.
        /// </summary>
        public TRet Dispatch<T1>(T1 arg1, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), throwOnNotFound);
            if (dg == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }

            Func<T1, TRet> func = dg as Func<T1, TRet>;
            return func(arg1);
        }
    }

    public class GenericDispatcherArg1Out1<TRet> : GenericDispatcherArg1Base
    {
        public GenericDispatcherArg1Out1<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), true, context);
            return this;
        }

        /// <summary>
        /// Handlers returning TRet with a single out parameter; both the return value and arg1 are
        /// produced on a miss as well.
        /// </summary>
        public TRet Dispatch<T1>(out T1 arg1, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), throwOnNotFound);
            if (dg == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }

            FuncOut1<T1, TRet> func = dg as FuncOut1<T1, TRet>;
            return func(out arg1);
        }
    }

    /// <summary>
    /// Two-argument form of the same exact-type binding, keyed by the pair of parameter types with
    /// by-ref unwrapped.
    /// </summary>
    public abstract class GenericDispatcherArg2Base : GenericDispatcherBase
    {
        protected string MethodName;
        protected Type RetType;
        /// <summary>
        /// Keyed by both parameter types together; a handler is found only when both match exactly.
        /// </summary>
        protected Dictionary<Type, Type, Delegate> Arg2ToDg = new Dictionary<Type, Type, Delegate>();

        public bool IsHandlerExist(Type arg1Type, Type arg2Type)
        {
            return Arg2ToDg.GetOrDefault(arg1Type, arg2Type) != null;
        }

        /// <summary>
        /// The two flags fix, per position, whether the handler's parameter must be by-ref, so (out
        /// T1, T2) handlers never mix with (T1, T2) ones.
        /// </summary>
        protected void
            Setup(string methodName, Type retType, bool isArg1Out, bool isArg2Out, object context)
        {
            SetupContext(context);

            MethodName = methodName;
            RetType = retType;

            Arg2ToDg.Clear();

            foreach (var pSigToInfo in ContextClassInfo.SigToHandler)
            {
                HandlerInfo info = pSigToInfo.Value;
                MethodSignature sig = info.Signature;
                // Same filter as the one-argument form, plus two parameters whose by-ref state
                // matches each flag.
                if ((info.Method.IsStatic ^ (Context != null)) && 
                    info.Method.Name == MethodName &&
                    info.RetType == RetType &&
                    sig.ArgCount == 2 && 
                    sig[0].IsByRef == isArg1Out && sig[1].IsByRef == isArg2Out)
                {
                    Type argType1 = sig[0];
                    if (argType1.IsByRef)
                        argType1 = argType1.GetElementType();

                    Type argType2 = sig[1];
                    if (argType2.IsByRef)
                        argType2 = argType2.GetElementType();
                    
                    Delegate dg = Delegate.CreateDelegate(info.DgType, Context, info.Method, false);
                    // Throws if two handlers reduce to the same type pair once by-ref is removed.
                    Arg2ToDg.Add(argType1, argType2, dg);
                }
            }
        }

        /// <summary>
        /// Looks up the exact pair of compile-time types, with no cast search.
        /// </summary>
        protected Delegate Find(Type t1, Type t2, bool throwOnNotFound)
        {
            Delegate dg;
            if (Arg2ToDg.TryGetValue(t1, t2, out dg))
                return dg;

            if (throwOnNotFound)
                ThrowNoProperMethod(RetType, MethodName, new Type[] { t1, t2 });

            return null;
        }
    }


    /// <summary>
    /// Binds void handlers taking two normal arguments.
    /// </summary>
    public class GenericDispatcherArg2 : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), false, false, context);
            return this;
        }

        public void Dispatch<T1, T2>(T1 arg1, T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
                return;

            Action<T1, T2> action = dg as Action<T1, T2>;
            action(arg1, arg2);
        }
    }

    /// <summary>
    /// Binds void handlers whose first parameter is out and second is a normal argument.
    /// </summary>
    public class GenericDispatcherArg2Out1 : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out1 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), true, false, context);
            return this;
        }

        public void Dispatch<T1, T2>(out T1 arg1, T2 arg2, bool throwOnNotFound = false)
        {
            // On a miss arg1 still must be assigned, so the default path runs before returning.
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                DefaultValue.Set<T1>(out arg1);
                return;
            }

            ActionOut1<T1, T2> action = dg as ActionOut1<T1, T2>;
            action(out arg1, arg2);
        }
    }
}
