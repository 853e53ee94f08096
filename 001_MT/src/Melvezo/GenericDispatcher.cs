/*
 * Calls methods of a context object or static class chosen by method name, argument types and
 * out/ref pattern, and also clears or counts HashSet instances whose element type is known only at
 * run time. GenericDispatcherBase scans a type once into a ClassInfo held in a Storage reached
 * through a static slot, recording every non-generic method with one to three parameters together
 * with its signature and delegate type. SetupContext keeps static methods when given a Type and
 * instance methods when given an object. GenericDispatcher binds a delegate per kept handler and
 * looks it up on each call by a signature built from the name and generic arguments, while the
 * Arg2/Arg3 dispatchers fix name, return type and out pattern in Setup and key delegates by
 * argument types alone. Setup must run before any Dispatch; a missing handler yields default
 * values unless throwing is requested.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Dispatcher for handlers returning void whose second parameter is out or ref and whose first
    /// is passed by value.
    /// </summary>
    public class GenericDispatcherArg2Out2 : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out2()
        {
        }
        /// <summary>
        /// Binds the dispatcher to the method name and context and returns this so construction and
        /// setup can be chained; call it again to rebind, since dispatching before any Setup has no
        /// handler table to search.
        /// </summary>
        public GenericDispatcherArg2Out2 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), false, true, context);
            return this;
        }
        /// <summary>
        /// The handler is picked only by the generic argument types, so Dispatch&lt;int, string&gt;
        /// reaches a method shaped like void Name(int a, out string b) and nothing else.
        /// </summary>
        public void Dispatch<T1, T2>(T1 arg1, out T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                // An out parameter must be assigned before returning, so the not-found path fills
                // arg2 through DefaultValue instead of leaving it untouched.
                DefaultValue.Set(out arg2);
                return;
            }
            (dg as ActionOut2<T1, T2>)(arg1, out arg2);
        }
    }

    /// <summary>
    /// Dispatcher for void handlers whose two parameters are both out or ref.
    /// </summary>
    public class GenericDispatcherArg2Out12 : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out12()
        {
        }
        public GenericDispatcherArg2Out12 Setup(string methodName, object context)
        {
            Setup(methodName, typeof(void), true, true, context);
            return this;
        }
        /// <summary>
        /// Both arguments are outputs, so the lookup key comes only from the type arguments the
        /// caller supplies, e.g. Dispatch(out int a, out float b) looks up (int, float).
        /// </summary>
        public void Dispatch<T1, T2>(out T1 arg1, out T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                DefaultValue.Set(out arg1, out arg2);
                return;
            }
            (dg as ActionOut12<T1, T2>)(out arg1, out arg2);
        }
    }

    /// <summary>
    /// Dispatcher for handlers with two by-value parameters returning TRet; Setup passes
    /// typeof(TRet) as the required return type and no out flags.
    /// </summary>
    public class GenericDispatcherArg2<TRet> : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2()
        {
        }
        public GenericDispatcherArg2<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), false, false, context);
            return this;
        }
        public TRet Dispatch<T1, T2>(T1 arg1, T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                // No handler for the pair of types gives default(TRet), e.g. 0 for int or null for
                // a class.
                return default(TRet);
            }
            return (dg as Func<T1, T2, TRet>)(arg1, arg2);
        }
    }

    /// <summary>
    /// Dispatcher for TRet-returning handlers whose first parameter is out or ref and second is by
    /// value.
    /// </summary>
    public class GenericDispatcherArg2Out1<TRet> : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out1()
        {
        }
        public GenericDispatcherArg2Out1<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), true, false, context);
            return this;
        }
        public TRet Dispatch<T1, T2>(out T1 arg1, T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                // DefaultValue<TRet>.Set assigns the out argument and supplies the value returned
                // in place of a handler result.
                return DefaultValue<TRet>.Set(out arg1);
            }
            return (dg as FuncOut1<T1, T2, TRet>)(out arg1, arg2);
        }
    }

    /// <summary>
    /// Dispatcher for TRet-returning handlers whose second parameter is out or ref.
    /// </summary>
    public class GenericDispatcherArg2Out2<TRet> : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out2()
        {
        }
        public GenericDispatcherArg2Out2<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), false, true, context);
            return this;
        }
        public TRet Dispatch<T1, T2>(T1 arg1, out T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                return DefaultValue<TRet>.Set(out arg2);
            }
            return (dg as FuncOut2<T1, T2, TRet>)(arg1, out arg2);
        }
    }

    /// <summary>
    /// Dispatcher for TRet-returning handlers whose two parameters are both out or ref.
    /// </summary>
    public class GenericDispatcherArg2Out12<TRet> : GenericDispatcherArg2Base
    {
        public GenericDispatcherArg2Out12()
        {
        }
        public GenericDispatcherArg2Out12<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), true, true, context);
            return this;
        }
        public TRet Dispatch<T1, T2>(out T1 arg1, out T2 arg2, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), throwOnNotFound);
            if (dg == null)
            {
                // Both out arguments must be assigned on the fallback path, so both go through
                // DefaultValue<TRet>.Set along with the returned value.
                return DefaultValue<TRet>.Set(out arg1, out arg2);
            }
            return (dg as FuncOut12<T1, T2, TRet>)(out arg1, out arg2);
        }
    }

    /// <summary>
    /// Base for three-parameter dispatchers: Setup filters the context's handlers down to one name,
    /// return type and out pattern, then stores a delegate per distinct triple of unwrapped
    /// parameter types.
    /// </summary>
    public abstract class GenericDispatcherArg3Base : GenericDispatcherBase
    {
        /// <summary>
        /// Name and return type fixed by the last Setup; Find uses them only to build the error
        /// message.
        /// </summary>
        protected string MethodName;
        protected Type RetType;
        /// <summary>
        /// Maps (arg1 type, arg2 type, arg3 type) with by-ref wrappers stripped to a bound
        /// delegate; rebuilt from scratch on every Setup.
        /// </summary>
        protected Dictionary<Type, Type, Type, Delegate> Arg3ToDg = new Dictionary<Type, Type, Type, Delegate>();

        protected GenericDispatcherArg3Base()
        {
        }

        /// <summary>
        /// True only when a delegate is stored for the exact triple and that delegate is not null.
        /// </summary>
        public bool IsHandlerExist(Type arg1Type, Type arg2Type, Type arg3Type)
        {
            return Arg3ToDg.GetOrDefault(arg1Type, arg2Type, arg3Type) != null;
        }

        /// <summary>
        /// Each flag says whether that parameter position must be out or ref; a handler is kept
        /// only if all three positions agree with the flags.
        /// </summary>
        protected void Setup(string methodName, Type retType, bool isArg1Out, bool isArg2Out, bool isArg3Out, object context)
        {
            SetupContext(context);

            MethodName = methodName;
            RetType = retType;

            // Clearing first means a second Setup with another name or context replaces the table
            // rather than mixing entries from both.
            Arg3ToDg.Clear();
            foreach (var kv in ContextClassInfo.SigToHandler)
            {
                var handler = kv.Value;
                var sig = handler.Signature;
                // A Type context leaves Context null and keeps only static methods; an object
                // context keeps only instance methods, so static methods are ignored for objects.
                if (handler.Method.IsStatic != (Context == null))
                    continue;
                if (handler.Method.Name != MethodName)
                    continue;
                // Return types are compared by exact equality, so a handler returning object does
                // not match a dispatcher set up for string.
                if (handler.RetType != RetType)
                    continue;
                if (sig.ArgCount != 3)
                    continue;
                // IsByRef is true for both out and ref parameters, so ref handlers pass these
                // checks as well.
                if (sig[0].IsByRef != isArg1Out)
                    continue;
                if (sig[1].IsByRef != isArg2Out)
                    continue;
                if (sig[2].IsByRef != isArg3Out)
                    continue;
                // Keys use the element type, e.g. a parameter declared out int has type Int32& and
                // is stored under Int32, matching typeof(T) in Dispatch.
                var t1 = sig[0];
                if (t1.IsByRef)
                    t1 = t1.GetElementType();
                var t2 = sig[1];
                if (t2.IsByRef)
                    t2 = t2.GetElementType();
                var t3 = sig[2];
                if (t3.IsByRef)
                    t3 = t3.GetElementType();
                // With throwOnBindFailure false, CreateDelegate returns null instead of throwing
                // when the method cannot bind to the delegate type, and that null is what gets
                // stored.
                var dg = Delegate.CreateDelegate(handler.DgType, Context, handler.Method, false);
                Arg3ToDg.Add(t1, t2, t3, dg);
            }
        }

        /// <summary>
        /// Looks up the exact type triple; when throwOnNotFound is set, ThrowNoProperMethod throws,
        /// so null is returned only when throwing was not requested.
        /// </summary>
        protected Delegate Find(Type t1, Type t2, Type t3, bool throwOnNotFound)
        {
            Delegate dg;
            if (Arg3ToDg.TryGetValue(t1, t2, t3, out dg))
                return dg;
            if (throwOnNotFound)
                ThrowNoProperMethod(RetType, MethodName, new Type[] { t1, t2, t3 });
            return null;
        }
    }

    /// <summary>
    /// Three-parameter dispatcher for TRet-returning handlers whose middle parameter is out or ref
    /// and whose first and third are by value.
    /// </summary>
    public class GenericDispatcherArg3Out2<TRet> : GenericDispatcherArg3Base
    {
        public GenericDispatcherArg3Out2()
        {
        }
        public GenericDispatcherArg3Out2<TRet> Setup(string methodName, object context)
        {
            Setup(methodName, typeof(TRet), false, true, false, context);
            return this;
        }
        /// <summary>
        /// Dispatch&lt;int, string, bool&gt; with an out string middle argument reaches a handler
        /// shaped like TRet Name(int a, out string b, bool c).
        /// </summary>
        public TRet Dispatch<T1, T2, T3>(T1 arg1, out T2 arg2, T3 arg3, bool throwOnNotFound = false)
        {
            Delegate dg = Find(typeof(T1), typeof(T2), typeof(T3), throwOnNotFound);
            if (dg == null)
            {
                return DefaultValue<TRet>.Set(out arg2);
            }
            return (dg as FuncOut2<T1, T2, T3, TRet>)(arg1, out arg2, arg3);
        }
    }

    /// <summary>
    /// Shared reflection layer: caches per-type handler lists, resolves the context, chooses
    /// delegate types for handlers and reports missing handlers.
    /// </summary>
    public abstract class GenericDispatcherBase
    {
        /// <summary>
        /// One reflected candidate method with its return type, its signature key and the delegate
        /// type used to bind it.
        /// </summary>
        protected class HandlerInfo
        {
            public MethodInfo Method;
            public Type RetType;
            public MethodSignature Signature;
            public Type DgType;
        }

        /// <summary>
        /// Per-type scan result; SigToHandler is the lookup used by every dispatcher, keyed by the
        /// MethodSignature the depot produced for each method.
        /// </summary>
        protected class ClassInfo
        {
            public Type Type;
            public List<HandlerInfo> HandlerInfos = new List<HandlerInfo>();
            public Dictionary<MethodSignature, HandlerInfo> SigToHandler = new Dictionary<MethodSignature, HandlerInfo>();
        }

        /// <summary>
        /// Everything cached across dispatchers: the signature depot and the scanned ClassInfo for
        /// each type.
        /// </summary>
        protected class Storage
        {
            public MethodSignatureDepot SigDepot = new MethodSignatureDepot();
            public Dictionary<Type, ClassInfo> ClassInfos = new Dictionary<Type, ClassInfo>();
        }

        /// <summary>
        /// Static, so all dispatcher instances reach the same slot and a type scanned once is
        /// reused by later dispatchers.
        /// </summary>
        private static TlsSlot<Storage> storageTls = new TlsSlot<Storage>();

        /// <summary>
        /// Runtime type of the context object, or the Type itself when a Type was passed; null
        /// until SetupContext runs.
        /// </summary>
        public Type ContextType;
        /// <summary>
        /// Instance on which bound delegates are invoked; null when dispatching to static methods.
        /// </summary>
        public object Context;
        protected ClassInfo ContextClassInfo;

        protected TlsCached<Storage> StorageCache = new TlsCached<Storage>(storageTls);

        protected GenericDispatcherBase()
        {
        }

        /// <summary>
        /// Becomes true after any SetupContext, because that is the only place ContextType is
        /// assigned in this code.
        /// </summary>
        public bool IsInitialized
        {
            get { return ContextType != null; }
        }

        /// <summary>
        /// Passing a Type selects static handling of that type; passing any other object selects
        /// instance handling of its runtime type. A null context throws from GetType.
        /// </summary>
        protected void SetupContext(object context)
        {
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
            ContextClassInfo = GetClassInfo(ContextType);
        }

        /// <summary>
        /// Returns the cached ClassInfo for t, or scans t on first request and caches the result.
        /// </summary>
        protected ClassInfo GetClassInfo(Type t)
        {
            var storage = StorageCache.GetOrNew();
            ClassInfo ci = storage.ClassInfos.GetOrDefault(t);
            if (ci == null)
            {
                ci = new ClassInfo();
                ci.Type = t;
                // Public and non-public, static and instance methods are scanned; without
                // FlattenHierarchy, static methods inherited from base types are not returned.
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Generic methods are skipped because a delegate type cannot be closed over
                    // their open type parameters here.
                    if (mi.IsGenericMethod)
                        continue;
                    var argInfos = mi.GetParameters();
                    // Keeps methods with one, two or three parameters; parameterless methods and
                    // those with four or more are never handlers.
                    if (argInfos.Length < 1 || 3 < argInfos.Length)
                        continue;
                    var minf = new HandlerInfo();
                    minf.Method = mi;
                    minf.RetType = mi.ReturnType;
                    minf.Signature = storage.SigDepot.Get(mi);
                    // Fixed per method at scan time, so binding in Setup only needs the stored
                    // delegate type.
                    minf.DgType = DecideDelegateType(minf);
                    // Dictionary.Add throws if two methods produce an equal signature key, and the
                    // whole scan of this type then fails without being cached.
                    ci.SigToHandler.Add(minf.Signature, minf);
                }
                // Cached only after the full scan succeeds, so later calls for the same type skip
                // reflection.
                storage.ClassInfos.Add(ci.Type, ci);
            }
            return ci;
        }

        /// <summary>
        /// Chooses the delegate type a handler binds to: general delegates when no parameter is
        /// by-ref, otherwise the ActionOut or FuncOut variant whose digits name the by-ref
        /// positions.
        /// </summary>
        private Type DecideDelegateType(HandlerInfo h)
        {
            MethodSignature sig = h.Signature;
            // Without any out or ref parameter the choice is left to
            // GeneralDelegate.GetGeneralType for the method.
            if (!sig.HasOutArg)
            {
                return GeneralDelegate.GetGeneralType(h.Method);
            }
            // The out-delegate families cover at most three parameters, so larger by-ref
            // signatures are refused with an exception.
            if (3 < sig.ArgCount)
                throw new Exception("Unable to handle 4+ parameter with out modifier");

            Type dgType;
            // Void handlers use the ActionOut family, closed over the parameter types only.
            if (h.RetType == typeof(void))
            {
                if (sig.ArgCount == 1)
                {
                    dgType = typeof(ActionOut1<>);
                }
                else if (sig.ArgCount == 2)
                {
                    // Example: void M(out int a, string b) has position 0 by-ref and position 1
                    // not, giving ActionOut1<,>, which becomes ActionOut1<int, string> below.
                    dgType = sig.ArgTypes[0].IsByRef ?
                        sig.ArgTypes[1].IsByRef ? typeof(ActionOut12<,>) : typeof(ActionOut1<,>) :
                        typeof(ActionOut2<,>);
                }
                else
                {
                    if (sig.ArgTypes[0].IsByRef)
                    {
                        dgType = sig.ArgTypes[1].IsByRef ?
                            sig.ArgTypes[2].IsByRef ? typeof(ActionOut123<,,>) : typeof(ActionOut12<,,>) :
                            sig.ArgTypes[2].IsByRef ? typeof(ActionOut13<,,>) : typeof(ActionOut1<,,>);
                    }
                    else
                    {
                        dgType = sig.ArgTypes[1].IsByRef ?
                            sig.ArgTypes[2].IsByRef ? typeof(ActionOut23<,,>) : typeof(ActionOut2<,,>) :
                            typeof(ActionOut3<,,>);
                    }
                }
                // GetUnrefTypes supplies the parameter types with by-ref wrappers removed, since
                // generic arguments cannot be by-ref types.
                return dgType.MakeGenericType(sig.GetUnrefTypes());
            }

            // Non-void handlers use the FuncOut family, with one more type parameter for the
            // result.
            if (sig.ArgCount == 1)
            {
                dgType = typeof(FuncOut1<,>);
            }
            else if (sig.ArgCount == 2)
            {
                dgType = sig.ArgTypes[0].IsByRef ?
                    sig.ArgTypes[1].IsByRef ? typeof(FuncOut12<,,>) : typeof(FuncOut1<,,>) :
                    typeof(FuncOut2<,,>);
            }
            else
            {
                // Example: bool M(int a, out float b, out string c) takes the else branch with
                // positions 1 and 2 by-ref, giving FuncOut23<,,,>.
                if (sig.ArgTypes[0].IsByRef)
                {
                    dgType = sig.ArgTypes[1].IsByRef ?
                        sig.ArgTypes[2].IsByRef ? typeof(FuncOut123<,,,>) : typeof(FuncOut12<,,,>) :
                        sig.ArgTypes[2].IsByRef ? typeof(FuncOut13<,,,>) : typeof(FuncOut1<,,,>);
                }
                else
                {
                    dgType = sig.ArgTypes[1].IsByRef ?
                        sig.ArgTypes[2].IsByRef ? typeof(FuncOut23<,,,>) : typeof(FuncOut2<,,,>) :
                        typeof(FuncOut3<,,,>);
                }
            }
            // The return type is added as the last type argument, so that example closes to
            // FuncOut23<int, float, string, bool>.
            return dgType.MakeGenericType(sig.GetUnrefTypes().Add(h.RetType));
        }

        /// <summary>
        /// True only when the context type has a handler with this signature and exactly this
        /// return type.
        /// </summary>
        protected bool IsHandlerExist(MethodSignature sig, Type retType)
        {
            HandlerInfo h = ContextClassInfo.SigToHandler.GetOrDefault(sig);
            return h != null && h.RetType == retType;
        }

        /// <summary>
        /// Signature and return type must both match; a handler with the right signature but
        /// another return type counts as not found.
        /// </summary>
        protected HandlerInfo FindHandler(Type retType, MethodSignature sig, bool throwOnNotFound = false)
        {
            var hi = ContextClassInfo.SigToHandler.GetOrDefault(sig);
            if (hi == null || hi.RetType != retType)
            {
                if (throwOnNotFound)
                    ThrowNoProperMethod(retType, sig);
                return null;
            }
            return hi;
        }

        /// <summary>
        /// Builds the message from the return type's codable name and the signature's string form,
        /// then throws.
        /// </summary>
        protected void ThrowNoProperMethod(Type retType, MethodSignature sig)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("No proper method for: {0} {1}", retType.GetCodableName(), sig);
            throw new Exception(sb.ToString());
        }

        /// <summary>
        /// Message lists the argument types in order, e.g. return int, name Hit and types (A, B, C)
        /// give a text of the form No proper method for: int Hit(A, B, C).
        /// </summary>
        protected void ThrowNoProperMethod(Type retType, string methodName, params Type[] argTypes)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("No proper method for: {0} {1}(", retType.GetCodableName(), methodName);
            for (int i = 0; i < argTypes.Length; i++)
            {
                if (i != 0)
                    sb.Append(", ");
                sb.Append(argTypes[i].GetCodableName());
            }
            sb.Append(")");
            throw new Exception(sb.ToString());
        }
    }

    /// <summary>
    /// Dispatcher that looks handlers up per call by method name, generic argument types and out
    /// flags, so one instance serves every method name of its context.
    /// </summary>
    public class GenericDispatcher : GenericDispatcherBase
    {
        public GenericDispatcher()
        {
        }

        /// <summary>
        /// Same as constructing and then calling Setup(context).
        /// </summary>
        public GenericDispatcher(object context)
        {
            Setup(context);
        }

        /// <summary>
        /// Binds a delegate for every handler of the context type that matches its static or
        /// instance kind; any method name can then be dispatched without further setup.
        /// </summary>
        public void Setup(object context)
        {
            SetupContext(context);
            // Drops delegates bound to a previous context so handlers of an old target are not
            // reused.
            handlerInfoToDg.Clear();
            foreach (var kv in ContextClassInfo.SigToHandler)
            {
                var h = kv.Value;
                // Static handlers are bound only for a Type context and instance handlers only for
                // an object context; handlers skipped here have no entry in handlerInfoToDg.
                if (h.Method.IsStatic != (Context == null))
                    continue;
                var dg = Delegate.CreateDelegate(h.DgType, Context, h.Method, false);
                handlerInfoToDg.Add(h, dg);
            }
        }

        /// <summary>
        /// Keyed by HandlerInfo reference; the HandlerInfo objects come from the cached ClassInfo,
        /// so lookups match the ones FindHandler returns.
        /// </summary>
        private Dictionary<HandlerInfo, Delegate> handlerInfoToDg = new Dictionary<HandlerInfo, Delegate>();

        /// <summary>
        /// The plain overloads check for a void handler; the TRet overloads below require that
        /// exact return type.
        /// </summary>
        public bool IsHandlerExist(string methodName, Type arg1Type)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, arg1Type);
            return IsHandlerExist(sig, typeof(void));
        }

        public bool IsHandlerExist(string methodName, Type arg1Type, Type arg2Type)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, arg1Type, arg2Type);
            return IsHandlerExist(sig, typeof(void));
        }

        public bool IsHandlerExist<TRet>(string methodName, Type arg1Type)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, arg1Type);
            return IsHandlerExist(sig, typeof(TRet));
        }

        public bool IsHandlerExist<TRet>(string methodName, Type arg1Type, Type arg2Type)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, arg1Type, arg2Type);
            return IsHandlerExist(sig, typeof(TRet));
        }

        /// <summary>
        /// Builds the signature from the name and the by-value type T1, finds a void handler and
        /// invokes it; when none exists the call does nothing.
        /// </summary>
        public void Dispatch<T1>(string methodName, T1 arg1)
        {
            // The bool before each type is its by-ref flag, so the same name with out T1 produces
            // a different signature and finds a different handler.
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
                return;
            (handlerInfoToDg[hi] as Action<T1>)(arg1);
        }
        /// <summary>
        /// For an out argument the flag is true, and a missing handler leaves arg1 at the value
        /// DefaultValue.Set assigns.
        /// </summary>
        public void Dispatch<T1>(string methodName, out T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
            {
                DefaultValue.Set<T1>(out arg1);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut1<T1>)(out arg1);
        }
        public void Dispatch<T1, T2>(string methodName, T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
                return;
            (handlerInfoToDg[hi] as Action<T1, T2>)(arg1, arg2);
        }
        public void Dispatch<T1, T2>(string methodName, out T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
            {
                DefaultValue.Set(out arg1, out arg2);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut1<T1, T2>)(out arg1, arg2);
        }
        public void Dispatch<T1, T2>(string methodName, T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
            {
                DefaultValue.Set(out arg2);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut2<T1, T2>)(arg1, out arg2);
        }
        public void Dispatch<T1, T2>(string methodName, out T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, false);
            if (hi == null)
            {
                DefaultValue.Set(out arg1, out arg2);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut12<T1, T2>)(out arg1, out arg2);
        }

        /// <summary>
        /// Generic argument order puts TRet first, e.g. Dispatch&lt;int, string&gt;("Name", s)
        /// looks for int Name(string).
        /// </summary>
        public TRet Dispatch<TRet, T1>(string methodName, T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
                return default(TRet);
            return (handlerInfoToDg[hi] as Func<T1, TRet>)(arg1);
        }
        public TRet Dispatch<TRet, T1>(string methodName, out T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }
            // The cast relies on the handler's delegate type having been built from the same
            // unwrapped types and return type that this signature describes.
            return (handlerInfoToDg[hi] as FuncOut1<T1, TRet>)(out arg1);
        }
        public TRet Dispatch<TRet, T1, T2>(string methodName, T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
                return default(TRet);
            return (handlerInfoToDg[hi] as Func<T1, T2, TRet>)(arg1, arg2);
        }
        public TRet Dispatch<TRet, T1, T2>(string methodName, out T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }
            return (handlerInfoToDg[hi] as FuncOut1<T1, T2, TRet>)(out arg1, arg2);
        }
        public TRet Dispatch<TRet, T1, T2>(string methodName, T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T2>(out arg2);
            }
            return (handlerInfoToDg[hi] as FuncOut2<T1, T2, TRet>)(arg1, out arg2);
        }
        public TRet Dispatch<TRet, T1, T2>(string methodName, out T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, false);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T1, T2>(out arg1, out arg2);
            }
            return (handlerInfoToDg[hi] as FuncOut12<T1, T2, TRet>)(out arg1, out arg2);
        }

        /// <summary>
        /// The OrThrow variants pass true to FindHandler, which throws with the return type and
        /// signature when no matching handler exists instead of returning a default.
        /// </summary>
        public void DispatchOrThrow<T1>(string methodName, T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
                return;
            (handlerInfoToDg[hi] as Action<T1>)(arg1);
        }
        public void DispatchOrThrow<T1>(string methodName, out T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
            {
                DefaultValue.Set(out arg1);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut1<T1>)(out arg1);
        }
        public void DispatchOrThrow<T1, T2>(string methodName, T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
                return;
            (handlerInfoToDg[hi] as Action<T1, T2>)(arg1, arg2);
        }
        public void DispatchOrThrow<T1, T2>(string methodName, out T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
            {
                DefaultValue.Set(out arg1);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut1<T1, T2>)(out arg1, arg2);
        }
        public void DispatchOrThrow<T1, T2>(string methodName, T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
            {
                DefaultValue.Set(out arg2);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut2<T1, T2>)(arg1, out arg2);
        }
        public void DispatchOrThrow<T1, T2>(string methodName, out T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(void), sig, true);
            if (hi == null)
            {
                DefaultValue.Set(out arg1, out arg2);
                return;
            }
            (handlerInfoToDg[hi] as ActionOut12<T1, T2>)(out arg1, out arg2);
        }

        public TRet DispatchOrThrow<TRet, T1>(string methodName, T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
                return default(TRet);
            var dg = (handlerInfoToDg[hi] as Func<T1, TRet>);
            return dg.Invoke(arg1);
        }
        public TRet DispatchOrThrow<TRet, T1>(string methodName, out T1 arg1)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }
            return (handlerInfoToDg[hi] as FuncOut1<T1, TRet>)(out arg1);
        }
        public TRet DispatchOrThrow<TRet, T1, T2>(string methodName, T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
                return default(TRet);
            return (handlerInfoToDg[hi] as Func<T1, T2, TRet>)(arg1, arg2);
        }
        public TRet DispatchOrThrow<TRet, T1, T2>(string methodName, out T1 arg1, T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), false, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T1>(out arg1);
            }
            return (handlerInfoToDg[hi] as FuncOut1<T1, T2, TRet>)(out arg1, arg2);
        }
        public TRet DispatchOrThrow<TRet, T1, T2>(string methodName, T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, false, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set<T2>(out arg2);
            }
            return (handlerInfoToDg[hi] as FuncOut2<T1, T2, TRet>)(arg1, out arg2);
        }
        public TRet DispatchOrThrow<TRet, T1, T2>(string methodName, out T1 arg1, out T2 arg2)
        {
            MethodSignature sig = StorageCache.Cached.SigDepot.Get(methodName, true, typeof(T1), true, typeof(T2));
            HandlerInfo hi = FindHandler(typeof(TRet), sig, true);
            if (hi == null)
            {
                return DefaultValue<TRet>.Set(out arg1, out arg2);
            }
            return (handlerInfoToDg[hi] as FuncOut12<T1, T2, TRet>)(out arg1, out arg2);
        }
    }

    /// <summary>
    /// Gives access to Clear and Count on a HashSet&lt;T&gt; object whose T is not known at compile
    /// time, using reflection cached per concrete type.
    /// </summary>
    public class HashSetAccessor
    {
        public HashSetAccessor()
        {
        }

        /// <summary>
        /// Static slot holding the per-type Info cache, shared by every call of the static methods
        /// below.
        /// </summary>
        private static TlsSlot<Cache> cacheSlot = new TlsSlot<Cache>();

        /// <summary>
        /// Reflection data for one closed HashSet type: its element type and the methods invoked
        /// for Clear and Count.
        /// </summary>
        public class Info
        {
            public Type Type;
            public Type ElementType;
            public MethodInfo ClearMethod;
            public MethodInfo GetCountMethod;
        }

        private class Cache
        {
            public Dictionary<Type, Info> TypeToInfo = new Dictionary<Type, Info>();
        }

        /// <summary>
        /// Empties any HashSet&lt;T&gt; instance; a null argument throws from GetType and a
        /// non-HashSet type throws from GetOrCreateInfo.
        /// </summary>
        public static void Clear(object hashSet)
        {
            Info info = GetOrCreateInfo(GetCache(), hashSet.GetType());
            info.ClearMethod.Invoke(hashSet, Reflection.ZERO_PARAMS_ARRAY);
        }

        /// <summary>
        /// Invokes the Count getter, whose boxed int result is unboxed with the cast.
        /// </summary>
        public static int Count(object hashSet)
        {
            Info info = GetOrCreateInfo(GetCache(), hashSet.GetType());
            return (int)info.GetCountMethod.Invoke(hashSet, Reflection.ZERO_PARAMS_ARRAY);
        }

        private static Cache GetCache()
        {
            return cacheSlot.GetOrNew<Cache>();
        }

        /// <summary>
        /// Returns the cached Info for t or builds it; building happens at most once per type while
        /// the cache lives.
        /// </summary>
        private static Info GetOrCreateInfo(Cache cache, Type t)
        {
            Info info = cache.TypeToInfo.GetOrDefault(t);
            if (info != null)
                return info;

            // Type check comes before any reflection so other collection types fail with a clear
            // message rather than a missing-method error.
            if (!t.IsHashSet())
                throw new Exception("Type should be HashSet");

            info = new Info();
            info.Type = t;
            info.ElementType = t.GetGenericElementType(0);
            // Looked up by name alone, which resolves because the closed HashSet type exposes a
            // single Clear method.
            info.ClearMethod = t.GetMethod("Clear");
            info.GetCountMethod = t.GetProperty("Count").GetGetMethod();

            // Added only after every field is filled, so a failed lookup leaves nothing cached for
            // the type.
            cache.TypeToInfo.Add(info.Type, info);
            return info;
        }
    }
}
