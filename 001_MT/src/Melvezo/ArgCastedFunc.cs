/*
 * The Func counterpart of the cast-argument action wrappers: ArgCastedFuncBase stores one delegate
 * given to Setup, and each Invoke casts its object argument to T with as, calls the delegate and
 * returns its TRet result. The classes implement the IArgCastedActionBase members, so code that
 * sets up action wrappers through that interface can set these up the same way.
 */
using System;


///
/// This supports type-casted-cached lambda injection instead of reflection method.
///
/// This is for native dll.
///
namespace Melvezo
{
	/// Request action base.
	public abstract class ArgCastedFuncBase<T> where T : class
	{
		/// <summary>
		/// Null until Setup is called; Invoke before that throws NullReferenceException.
		/// </summary>
		protected T Func = null;


		/// Delegate type.
		public Type DelegateType
		{
			get { return typeof(T); }
		}


		/// Determines Action is not null.
		public bool IsSetuped
		{
			get { return Func != null; }
		}


		/// Constructor.
		protected ArgCastedFuncBase()
		{
		}


		/// Setup Action.
		public void Setup(object obj)
		{
			this.Func = (T)obj;
		}
	}


	/// Request action.
	public class ArgCastedFunc<T, TRet> : ArgCastedFuncBase<Func<T, TRet>>, IArgCastedFunc<TRet> where T : class
	{
		/// Constructor.
		public ArgCastedFunc()
		{
		}


		/// Invoke with casted arg: T.
		public TRet Invoke(object argToCast)
		{
			// A mismatched argument becomes null through as, and the delegate decides what to
			// return for it.
			return Func(argToCast as T);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	/// <summary>
	/// The type parameters follow the delegate's order: cast argument, typed argument, then the
	/// return type.
	/// </summary>
	public class FrontArgCastedFunc<T, TArg1, TRet> : ArgCastedFuncBase<Func<T, TArg1, TRet>>, IFrontArgCastedFunc<TArg1, TRet> where T : class
	{
		/// Constructor.
		public FrontArgCastedFunc()
		{
		}


		public TRet Invoke(object argToCast, TArg1 arg1)
		{
			return Func(argToCast as T, arg1);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	public class FrontArgCastedFunc<T, TArg1, TArg2, TRet> : ArgCastedFuncBase<Func<T, TArg1, TArg2, TRet>>, IFrontArgCastedFunc<TArg1, TArg2, TRet> where T : class
	{
		/// Constructor.
		public FrontArgCastedFunc()
		{
		}


		public TRet Invoke(object argToCast, TArg1 arg1, TArg2 arg2)
		{
			return Func(argToCast as T, arg1, arg2);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}
}
