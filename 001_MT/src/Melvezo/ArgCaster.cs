/*
 * Calls a delegate held only as object, with object arguments, by casting each argument to the
 * delegate's own parameter type. Each Invoke overload handles one shape: Action or Func, with one
 * or two arguments. It looks up the delegate's runtime type in the Cache from cacheSlot. On a miss
 * it checks the shape with GeneralDelegate.GetInfo and gets a wrapper from ArgCasterMaker, then
 * stores it under the delegate type so later calls skip reflection.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    public class ArgCaster
    {
        /// <summary>
        /// Wrappers are keyed by the delegate's runtime type, with one dictionary per Invoke
        /// overload. The Func maps hold object because the wrapper's type depends on TRet.
        /// </summary>
        class Cache
        {
            public Dictionary<Type, Action<object, object>> TypeToAction1Wrapper = new Dictionary<Type, Action<object, object>>();
            public Dictionary<Type, Action<object, object, object>> TypeToAction2Wrapper = new Dictionary<Type, Action<object, object, object>>();
            public Dictionary<Type, object> TypeToFunc1Wrapper = new Dictionary<Type, object>();
            public Dictionary<Type, object> TypeToFunc2Wrapper = new Dictionary<Type, object>();
        }


        static TlsSlot<Cache> cacheSlot = new TlsSlot<Cache>();

        static Cache GetCache() {
            return cacheSlot.GetOrNew<Cache>();
        }

        /// <summary>
        /// Example: dg is an Action&lt;string&gt; and arg1 is "x". The first call finds no wrapper,
        /// GetInfo reports one string argument, and the stored wrapper casts dg back to
        /// Action&lt;string&gt; and passes "x" as string. A non-string arg1 reaches the delegate as
        /// null rather than failing, and a null dg throws on GetType.
        /// </summary>
        public static void Invoke(object dg, object arg1) {
            var dgType = dg.GetType();
            var cache = GetCache();
            var wrapper = cache.TypeToAction1Wrapper.GetOrDefault(dgType);
            if (wrapper == null) {
                var info = GeneralDelegate.GetInfo(dgType);
                // A rejected type is never cached, so every later call with it runs GetInfo again
                // and throws again.
                if (info.IsAction == false || info.ArgCount != 1) {
                    throw new Exception("Parameter(dg) type invalid");
                }
                wrapper = ArgCasterMaker.MakeNonbindAction(info.ArgTypes[0]);
                cache.TypeToAction1Wrapper.Add(dgType, wrapper);

            }
            wrapper.Invoke(dg, arg1);
        }

        public static void Invoke(object dg, object arg1, object arg2) {
            var dgType = dg.GetType();
            var cache = GetCache();
            var wrapper = cache.TypeToAction2Wrapper.GetOrDefault(dgType);
            if (wrapper == null) {
                var info = GeneralDelegate.GetInfo(dgType);
                if (info.IsAction == false || info.ArgCount != 2) {
                    throw new Exception("Parameter(dg) type invalid");
                }
                wrapper = ArgCasterMaker.MakeNonbindAction(info.ArgTypes[0], info.ArgTypes[1]);
                cache.TypeToAction2Wrapper.Add(dgType, wrapper);
            }
            wrapper.Invoke(dg, arg1, arg2);
        }

        public static TRet Invoke<TRet>(object dg, object arg1) {
            var dgType = dg.GetType();
            var cache = GetCache();
            var wrapper = cache.TypeToFunc1Wrapper.GetOrDefault(dgType);
            if (wrapper == null) {
                var info = GeneralDelegate.GetInfo(dg);
                // The return type must equal TRet exactly, so a Func<string, int> called with TRet
                // object is rejected.
                if (info.IsFunc == false || info.ArgCount != 1 || info.RetType != typeof(TRet)) {
                    throw new Exception("Parameter(dg) type invalid");
                }
                wrapper = ArgCasterMaker.MakeNonbindFunc<TRet>(info.ArgTypes[0]);
                cache.TypeToFunc1Wrapper.Add(dgType, wrapper);
            }

            Func<object, object, TRet> func = wrapper as Func<object, object, TRet>;
            return func(dg, arg1);
        }

        public static TRet Invoke<TRet>(object dg, object arg1, object arg2) {
            var dgType = dg.GetType();
            var cache = GetCache();
            var wrapper = cache.TypeToFunc2Wrapper.GetOrDefault(dgType);
            if (wrapper == null) {
                var info = GeneralDelegate.GetInfo(dg);
                if (info.IsFunc == false || info.ArgCount != 2 || info.RetType != typeof(TRet)) {
                    throw new Exception("Parameter(dg) type invalid");
                }
                wrapper = ArgCasterMaker.MakeNonbindFunc<TRet>(info.ArgTypes[0], info.ArgTypes[1]);
                cache.TypeToFunc2Wrapper.Add(dgType, wrapper);
            }

            Func<object, object, object, TRet> func = wrapper as Func<object, object, object, TRet>;
            return func(dg, arg1, arg2);
        }
    }
}
