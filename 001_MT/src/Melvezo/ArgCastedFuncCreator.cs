/*
 * Builds the Func wrappers from a runtime argument type by closing the generic wrapper class with
 * MakeGenericType and instantiating it with Activator.CreateInstance. The result still needs Setup
 * with a delegate before Invoke.
 */
using System;

namespace Melvezo
{
    public class ArgCastedFuncCreator
    {

        public static IArgCastedFunc<TRet> Create<TRet>(Type argType) {
            // argType fills the cast parameter and TRet the result; a value type as argType breaks
            // the class constraint and makes MakeGenericType throw ArgumentException.
            var closedType = typeof(ArgCastedFunc<,>).MakeGenericType(argType, typeof(TRet));
            return Activator.CreateInstance(closedType) as IArgCastedFunc<TRet>;
        }

        public static IFrontArgCastedFunc<TArg1, TRet> CreateFrontCasted<TArg1, TRet>(Type argType) {
            var closedType = typeof(FrontArgCastedFunc<,,>).MakeGenericType(argType, typeof(TArg1), typeof(TRet));
            return Activator.CreateInstance(closedType) as IFrontArgCastedFunc<TArg1, TRet>;
        }
        public static IFrontArgCastedFunc<TArg1, TArg2, TRet> CreateFrontCasted<TArg1, TArg2, TRet>(Type argType) {
            var closedType = typeof(FrontArgCastedFunc<,,,>).MakeGenericType(argType, typeof(TArg1), typeof(TArg2), typeof(TRet));
            return Activator.CreateInstance(closedType) as IFrontArgCastedFunc<TArg1, TArg2, TRet>;
        }
        public static IRearArgCastedFunc<TArg1, TRet> CreateRearCasted<TArg1, TRet>(Type argType) {
            // MakeGenericType assigns arguments by position, here TArg1, TRet and then the runtime
            // argType, so the closed type's parameter list must follow that order.
            var closedType = typeof(RearArgCastedFunc<,,>).MakeGenericType( typeof(TArg1), typeof(TRet), argType);
            return Activator.CreateInstance(closedType) as IRearArgCastedFunc<TArg1, TRet>;
        }
        public static IRearArgCastedFunc<TArg1, TArg2, TRet> CreateRearCasted<TArg1, TArg2, TRet>(Type argType) {
            var closedType = typeof(RearArgCastedFunc<,,,>).MakeGenericType(typeof(TArg1), typeof(TArg2), typeof(TRet), argType);
            return Activator.CreateInstance(closedType) as IRearArgCastedFunc<TArg1, TArg2, TRet>;
        }
    }

}
