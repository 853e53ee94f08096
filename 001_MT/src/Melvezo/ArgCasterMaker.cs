/*
 * Builds lambdas that let code holding delegates and arguments as object call them with typed
 * arguments. Each private generic method returns a lambda that casts with as. The public Make
 * methods close one of those generic definitions over runtime Type values with MakeGenericMethod
 * and invoke it through reflection. Nonbind wrappers take the delegate as their first argument, so
 * one wrapper per type set serves every delegate and is cached whole. Bind wrappers capture a
 * single delegate, so only the closed MethodInfo is cached and a fresh wrapper is built per call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    public class ArgCasterMaker
    {
        /// <summary>
        /// Reflection results are keyed by argument types, plus the return type for Func. A null
        /// lookup result counts as a miss and is filled with Add.
        /// </summary>
        class Cache
        {
            ////////////////////////////////
            /// Action
            public Dictionary<Type, Action<object, object>> Arg1ToNonbindAction = new Dictionary<Type, Action<object, object>>();
            public Dictionary<Type, Type, Action<object, object, object>> Arg2ToNonbindAction = new Dictionary<Type, Type, Action<object, object, object>>(null, null);
            public Dictionary<Type, MethodInfo> Arg1ToConcreteBindActionMethod = new Dictionary<Type, MethodInfo>();
            public Dictionary<Type, Type, MethodInfo> Arg2ToConcreteBindActionMethod = new Dictionary<Type, Type, MethodInfo>(null, null);
            /// <summary>
            /// Holds the validated GeneralDelegate.Info for each Action delegate type, so
            /// MakeArg1BindAction and MakeArg2BindAction call GetInfo at most once per type.
            /// </summary>
            public Dictionary<Type, GeneralDelegate.Info> Action1TypeToInfo = new Dictionary<Type, GeneralDelegate.Info>();
            public Dictionary<Type, GeneralDelegate.Info> Action2TypeToInfo = new Dictionary<Type, GeneralDelegate.Info>();

            ////////////////////////////////
            /// Func
            public Dictionary<Type, Type, object> Arg1ToNonbindFunc = new Dictionary<Type, Type, object>(null, null);
            public Dictionary<Type, Type, Type, object> Arg2ToNonbindFunc = new Dictionary<Type, Type, Type, object>();
            public Dictionary<Type, Type, MethodInfo> Arg1ToConcreteBindFuncMethod = new Dictionary<Type, Type, MethodInfo>(null, null);
            public Dictionary<Type, Type, Type, MethodInfo> Arg2ToConcreteBindFuncMethod = new Dictionary<Type, Type, Type, MethodInfo>();
        };

        static TlsSlot<Cache> cacheSlot = new TlsSlot<Cache>();

        static Cache GetCache() {
            return cacheSlot.GetOrNew<Cache>();
        }


        /// <summary>
        /// make nonbind action cast wrapper
        /// </summary>
        static Action<object, object> NonbindAction1<TArg1>() where TArg1 : class {
            // The class constraint is what permits the as casts. An argument of another type
            // arrives as null instead of throwing, and MakeGenericMethod rejects a value-type
            // argument type.
            return (action, arg) => (action as Action<TArg1>).Invoke(arg as TArg1);
        }
        static Action<object, object, object> NonbindAction2<TArg1, TArg2>() where TArg1 : class where TArg2 : class {
            // Each of the two arguments is cast to its own type independently, so either can
            // become null on its own.
            return (action, arg1, arg2) => (action as Action<TArg1, TArg2>).Invoke(arg1 as TArg1, arg2 as TArg2);
        }

        /// <summary>
        /// make bind action cast wrapper
        /// </summary>
        static Action<object> BindAction1<TArg1>(Action<TArg1> action) where TArg1 : class {
            // The closure captures the delegate, so the returned Action<object> is tied to that
            // one action instance.
            return arg => action.Invoke(arg as TArg1);
        }
        static Action<object, object> BindAction2<TArg1, TArg2>(Action<TArg1, TArg2> action) where TArg1 : class where TArg2 : class {
            return (arg1, arg2) => action.Invoke(arg1 as TArg1, arg2 as TArg2);
        }

        /// <summary>
        /// Func counterparts of the action wrappers. TRet has no constraint because the result is
        /// returned as is, never cast.
        /// </summary>
        static Func<object, object, TRet> NonbindFunc1<TArg1, TRet>() where TArg1 : class {
            return (func, arg) => (func as Func<TArg1, TRet>).Invoke(arg as TArg1);
        }
        static Func<object, object, object, TRet> NonbindFunc2<TArg1, TArg2, TRet>() where TArg1 : class where TArg2 : class {
            return (func, arg1, arg2) => (func as Func<TArg1, TArg2, TRet>).Invoke(arg1 as TArg1, arg2 as TArg2);
        }

        static Func<object, TRet> BindFunc1<TArg1, TRet>(Func<TArg1, TRet> func) where TArg1 : class {
            return arg => func.Invoke(arg as TArg1);
        }
        static Func<object, object, TRet> BindFunc2<TArg1, TArg2, TRet>(Func<TArg1, TArg2, TRet> func) where TArg1 : class where TArg2 : class {
            return (arg1, arg2) => func.Invoke(arg1 as TArg1, arg2 as TArg2);
        }

        /// <summary>
        /// Open generic definitions are looked up once by name when the static fields are
        /// initialized, and the Make methods close them over runtime types. Because nameof is used,
        /// renaming a private generic method keeps the lookup in step.
        /// </summary>
        static MethodInfo genNonbindAction1Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(NonbindAction1));
        static MethodInfo genNonbindAction2Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(NonbindAction2));
        static MethodInfo genBindAction1Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(BindAction1));
        static MethodInfo genBindAction2Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(BindAction2));
        static MethodInfo genNonbindFunc1Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(NonbindFunc1));
        static MethodInfo genNonbindFunc2Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(NonbindFunc2));

        static MethodInfo genBindFunc1Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(BindFunc1));
        static MethodInfo genBindFunc2Method = Reflection.FindMethod(typeof(ArgCasterMaker), nameof(BindFunc2));

        /// <summary>
        /// Example: for typeof(string) the first call closes NonbindAction1 into
        /// NonbindAction1&lt;string&gt;. It invokes that with no arguments and a null target, since
        /// the method is static, and caches the returned lambda. Later calls with typeof(string)
        /// return that same instance.
        /// </summary>
        public static Action<object, object> MakeNonbindAction(Type arg1Type) {
            var cache = GetCache();
            var wrapper = cache.Arg1ToNonbindAction.GetOrDefault(arg1Type);
            if (wrapper != null) return wrapper;

            var concreteMethod = genNonbindAction1Method.MakeGenericMethod(arg1Type);
            wrapper = concreteMethod.Invoke(null, Reflection.ZERO_PARAMS_ARRAY) as Action<object, object>;

            // The wrapper is added only after it has been built, so if MakeGenericMethod throws,
            // the cache is left unchanged.
            cache.Arg1ToNonbindAction.Add(arg1Type, wrapper);
            return wrapper;
        }

        public static Action<object, object, object> MakeNonbindAction(Type arg1Type, Type arg2Type) {
            var cache = GetCache();
            var wrapper = cache.Arg2ToNonbindAction.GetOrDefault(arg1Type, arg2Type);
            if (wrapper != null) return wrapper;

            // The key is the ordered pair, so (string, object) and (object, string) get separate
            // wrappers.
            var concreateMethod = genNonbindAction2Method.MakeGenericMethod(arg1Type, arg2Type);
            wrapper = concreateMethod.Invoke(null, Reflection.ZERO_PARAMS_ARRAY) as Action<object, object, object>;

            cache.Arg2ToNonbindAction.Add(arg1Type, arg2Type, wrapper);
            return wrapper;
        }

        /// <summary>
        /// TArg1 is known at compile time, but the closed method still comes from reflection. It is
        /// stored in Arg1ToConcreteBindActionMethod, the same map MakeArg1BindAction reads.
        /// </summary>
        public static Action<object> MakeBindAction<TArg1>(Action<TArg1> action) where TArg1 : class {
            var cache = GetCache();
            var argType = typeof(TArg1);

            var concreateMethod = cache.Arg1ToConcreteBindActionMethod.GetOrDefault(argType);
            if (concreateMethod == null) {
                concreateMethod = genBindAction1Method.MakeGenericMethod(argType);
                cache.Arg1ToConcreteBindActionMethod.Add(argType, concreateMethod);
            }
            // Each call runs the closed method again and produces a new wrapper around this
            // action; only the MethodInfo is reused.
            return concreateMethod.Invoke(null, new object[] { action } ) as Action<object>;
        }

        public static Action<object, object> MakeBindAction<TArg1, TArg2>(Action<TArg1, TArg2> action) where TArg1 : class where TArg2 : class {
            var cache = GetCache();
            var arg1Type = typeof(TArg1);
            var arg2Type = typeof(TArg2);

            var concreteMethod = cache.Arg2ToConcreteBindActionMethod.GetOrDefault(arg1Type, arg2Type);
            if (concreteMethod == null) {
                concreteMethod = genBindAction2Method.MakeGenericMethod(arg1Type, arg2Type);
                cache.Arg2ToConcreteBindActionMethod.Add(arg1Type, arg2Type, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { action }) as Action<object, object>;

        }

        /// <summary>
        /// Handles an Action whose parameter type is known only at run time. GetInfo checks the
        /// delegate's runtime type once and rejects anything but a one-argument action. The Info is
        /// cached under that type, then its parameter type drives MakeGenericMethod.
        /// </summary>
        public static Action<object> MakeArg1BindAction(object action) {
            var cache = GetCache();
            var delegateType = action.GetType();
            var info = cache.Action1TypeToInfo.GetOrDefault(delegateType);
            if (info == null) {
                info = GeneralDelegate.GetInfo(delegateType);
                if (info.IsAction == false || info.ArgCount != 1) {
                    throw new Exception("only Action<T> type can be handled");
                }
                cache.Action1TypeToInfo.Add(delegateType, info);
            }

            var argType = info.ArgTypes[0];
            // Closed methods are keyed by parameter type alone, so MakeBindAction<string> and this
            // path resolve to the same MethodInfo for string.
            var concreteMethod = cache.Arg1ToConcreteBindActionMethod.GetOrDefault(argType);
            if (concreteMethod == null) {
                concreteMethod = genBindAction1Method.MakeGenericMethod(argType);
                cache.Arg1ToConcreteBindActionMethod.Add(argType, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { action }) as Action<object>;
        }

        public static Action<object, object> MakeArg2BindAction(object action) {
            var cache = GetCache();
            var delegateType = action.GetType();
            var info = cache.Action2TypeToInfo.GetOrDefault(delegateType);
            if (info == null) {
                info = GeneralDelegate.GetInfo(delegateType);
                if (info.IsAction == false || info.ArgCount != 2) {
                    throw new Exception("only Action<T1, T2> type can be handled");
                }
                cache.Action2TypeToInfo.Add(delegateType, info);
            }
            // The Info's ArgTypes give the ordered pair that closes BindAction2 and keys
            // Arg2ToConcreteBindActionMethod.
            var arg1Type = info.ArgTypes[0];
            var arg2Type = info.ArgTypes[1];

            var concreteMethod = cache.Arg2ToConcreteBindActionMethod.GetOrDefault(arg1Type, arg2Type);
            if (concreteMethod == null) {
                concreteMethod = genBindAction2Method.MakeGenericMethod(arg1Type, arg2Type);
                cache.Arg2ToConcreteBindActionMethod.Add(arg1Type, arg2Type, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { action }) as Action<object, object>;
        }


        /// <summary>
        /// The key combines the argument type and TRet, so a Func&lt;string, int&gt; wrapper and a
        /// Func&lt;string, object&gt; wrapper never share an entry.
        /// </summary>
        public static Func<object, object, TRet> MakeNonbindFunc<TRet>(Type arg1Type) {
            var cache = GetCache();
            Func<object, object, TRet> wrapper = cache.Arg1ToNonbindFunc.GetOrDefault(arg1Type, typeof(TRet)) as Func<object, object, TRet>;
            if (wrapper != null) return wrapper;
            var concreteMethod = genNonbindFunc1Method.MakeGenericMethod(arg1Type, typeof(TRet));
            wrapper = concreteMethod.Invoke(null, Reflection.ZERO_PARAMS_ARRAY) as Func<object, object, TRet>;
            cache.Arg1ToNonbindFunc.Add(arg1Type, typeof(TRet), wrapper);
            return wrapper;
        }

        public static Func<object, object, object, TRet> MakeNonbindFunc<TRet>(Type arg1Type, Type arg2Type) {
            var cache = GetCache();
            Func<object, object, object, TRet> wrapper = cache.Arg2ToNonbindFunc.GetOrDefault(arg1Type, arg2Type, typeof(TRet)) as Func<object, object, object, TRet>;
            if (wrapper != null) return wrapper;
            // Same pattern as the one-argument version, with a three-part key: both argument
            // types, then the return type.
            var concreteMethod = genNonbindFunc2Method.MakeGenericMethod(arg1Type, arg2Type, typeof(TRet));
            wrapper = concreteMethod.Invoke(null, Reflection.ZERO_PARAMS_ARRAY) as Func<object, object, object, TRet>;
            cache.Arg2ToNonbindFunc.Add(arg1Type, arg2Type, typeof(TRet), wrapper);
            return wrapper;
        }

        public static Func<object, TRet> MakeBindFunc<TArg1, TRet>(Func<TArg1, TRet> func) where TArg1 : class {
            var cache = GetCache();
            var arg1Type = typeof(TArg1);
            var retType = typeof(TRet);

            var concreateMethod = cache.Arg1ToConcreteBindFuncMethod.GetOrDefault(arg1Type, retType);
            if (concreateMethod == null) {
                concreateMethod = genBindFunc1Method.MakeGenericMethod(arg1Type, retType);
                cache.Arg1ToConcreteBindFuncMethod.Add(arg1Type, retType, concreateMethod);
            }
            return concreateMethod.Invoke(null, new object[] { func }) as Func<object, TRet>;
        }

        public static Func<object, object, TRet> MakeBindFunc<TArg1, TArg2, TRet>(Func<TArg1, TArg2, TRet> func) where TArg1 : class where TArg2 : class {
            var cache = GetCache();
            var arg1Type = typeof(TArg1);
            var arg2Type = typeof(TArg2);
            var retType = typeof(TRet);

            var concreteMethod = cache.Arg2ToConcreteBindFuncMethod.GetOrDefault(arg1Type, arg2Type, retType);
            if (concreteMethod == null) {
                concreteMethod = genBindFunc2Method.MakeGenericMethod(arg1Type, arg2Type, retType);
                cache.Arg2ToConcreteBindFuncMethod.Add(arg1Type, arg2Type, retType, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { func }) as Func<object, object, TRet>;

        }

        /// <summary>
        /// The result is object because the return type is known only from the delegate's Info at
        /// run time. The value is the Func&lt;object, TRet&gt; that BindFunc1 builds over those
        /// types. GetInfo runs on every call here.
        /// </summary>
        public static object MakeArg1BindFunc(object func) {
            var cache = GetCache();
            var delegateType = func.GetType();
            var info = GeneralDelegate.GetInfo(delegateType);
            if (info.IsFunc == false || info.ArgCount != 1) {
                throw new Exception("only Func<T, TRet> type can be handled");
            }

            var argType = info.ArgTypes[0];
            var retType = info.RetType;

            var concreteMethod = cache.Arg1ToConcreteBindFuncMethod.GetOrDefault(argType, retType);
            if (concreteMethod == null) {
                concreteMethod = genBindFunc1Method.MakeGenericMethod(argType, retType);
                cache.Arg1ToConcreteBindFuncMethod.Add(argType, retType, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { func });
        }

        public static object MakeArg2BindFunc(object func) {
            var cache = GetCache();
            var delegateType = func.GetType();
            var info = GeneralDelegate.GetInfo(delegateType);
            // Rejects anything but a two-argument Func; the Info's two argument types and return
            // type then close BindFunc2.
            if (info.IsFunc == false || info.ArgCount != 2) {
                throw new Exception("only Func<T1, T2, TRet> type can be handled");
            }
            var arg1Type = info.ArgTypes[0];
            var arg2Type = info.ArgTypes[1];
            var retType = info.RetType;

            var concreteMethod = cache.Arg2ToConcreteBindFuncMethod.GetOrDefault(arg1Type, arg2Type, retType);
            if (concreteMethod == null) {
                concreteMethod = genBindFunc2Method.MakeGenericMethod(arg1Type, arg2Type, retType);
                cache.Arg2ToConcreteBindFuncMethod.Add(arg1Type, arg2Type, retType, concreteMethod);
            }

            return concreteMethod.Invoke(null, new object[] { func });

        }

        public static Func<object, TRet> MakeArg1BindFunc<TRet>(object func) {
            // A typed shortcut over the object version. If TRet differs from the delegate's real
            // return type, the as cast yields null.
            return MakeArg1BindFunc(func) as Func<object, TRet>;
        }

        public static Func<object, object, TRet> MakeArg2BindFunc<TRet>(object func) {
            return MakeArg2BindFunc(func) as Func<object, object, TRet>;
        }
    }

}
