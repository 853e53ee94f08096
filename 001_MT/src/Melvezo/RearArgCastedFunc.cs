/*
 * Calls a typed Func whose last parameter arrives as object, casting that value with as T before
 * the call. The two classes cover one or two leading typed arguments. Func and Setup come from
 * ArgCastedFuncBase, and the explicit IArgCastedActionBase members forward to those base members.
 */
using System;

namespace Melvezo
{
    public class RearArgCastedFunc<TArg1, TRet, T> : ArgCastedFuncBase<Func<TArg1, T, TRet>>, IRearArgCastedFunc<TArg1, TRet> where T : class
    {
        public RearArgCastedFunc() { }

        public TRet Invoke(TArg1 arg1, object argToCast) {
            // A last argument that is not a T reaches Func as null.
            return Func(arg1, argToCast as T);
        }

        Type IArgCastedActionBase.DelegateType => this.DelegateType;
        bool IArgCastedActionBase.IsSetuped => this.IsSetuped;
        void IArgCastedActionBase.Setup(object method) => this.Setup(method);
    }

    public class RearArgCastedFunc<TArg1, TArg2, TRet, T> : ArgCastedFuncBase<Func<TArg1, TArg2,  T, TRet>>, IRearArgCastedFunc<TArg1, TArg2, TRet>  where T : class
    {
        public RearArgCastedFunc() { }

        public TRet Invoke(TArg1 arg1, TArg2 arg2, object argToCast) {
            return Func(arg1, arg2, argToCast as T);
        }
        Type IArgCastedActionBase.DelegateType => this.DelegateType;
        bool IArgCastedActionBase.IsSetuped => this.IsSetuped;
        void IArgCastedActionBase.Setup(object method) => this.Setup(method);
    }
}
