/*
 * Lets a caller that only has a runtime Type call a strongly typed Action through an object
 * argument: each wrapper holds one delegate and, on Invoke, casts the object to T with as before
 * calling it. ArgCastedActionCreator closes the matching generic wrapper with MakeGenericType and
 * Activator.CreateInstance. The caller must then pass Setup a delegate of exactly DelegateType
 * before calling Invoke. Front variants take the cast argument first and typed arguments after it.
 * Rear variants take the typed arguments first and the cast argument last. Each concrete class
 * routes the IArgCastedActionBase members to the shared base class.
 */
using System;


///
/// This supports type-casted-cached lambda injection instead of reflection method.
///
/// This is for native dll.
///
namespace Melvezo
{
	/// Request action.
	public abstract class ArgCastedActionBase<T> where T : class
	{
		/// <summary>
		/// Stays null until Setup; calling Invoke before then invokes a null delegate and throws
		/// NullReferenceException, which IsSetuped lets callers check for beforehand.
		/// </summary>
		protected T Action = null;


		/// Delegate type.
		public Type DelegateType
		{
			// The exact delegate type Setup accepts; for ArgCastedAction<string> it is
			// Action<string>, for RearArgCastedAction<int, string> it is Action<int, string>.
			get { return typeof(T); }
		}


		/// Determines Action is not null.
		public bool IsSetuped
		{
			get { return Action != null; }
		}


		/// Constructor.
		protected ArgCastedActionBase()
		{
		}


		/// Setup Action.
		public void Setup(object obj)
		{
			// The direct cast throws InvalidCastException when obj is not a T; passing null is
			// allowed and leaves IsSetuped false.
			this.Action = (T)obj;
		}
	}


	/// Request action.
	public class ArgCastedAction<T> : ArgCastedActionBase<Action<T>>, IArgCastedAction where T : class
	{
		/// Constructor.
		public ArgCastedAction()
		{
		}


		/// Invoke with casted arg: T.
		public void Invoke(object argToCast)
		{
			// Because of as, an argument of another type reaches the delegate as null instead of
			// throwing here.
			Action(argToCast as T);
		}


		/// <summary>
		/// Explicit members for IArgCastedActionBase forward to the base, so a wrapper held only
		/// through that interface can still be set up and checked.
		/// </summary>
		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	public class FrontArgCastedAction<T, TArg1> : ArgCastedActionBase<Action<T, TArg1>>, IFrontArgCastedAction<TArg1> where T : class
	{
		/// Constructor.
		public FrontArgCastedAction()
		{
		}


		public void Invoke(object argToCast, TArg1 arg1)
		{
			Action(argToCast as T, arg1);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	public class FrontArgCastedAction<T, TArg1, TArg2> : ArgCastedActionBase<Action<T, TArg1, TArg2>>, IFrontArgCastedAction<TArg1, TArg2> where T : class
	{
		/// Constructor.
		public FrontArgCastedAction()
		{
		}


		public void Invoke(object argToCast, TArg1 arg1, TArg2 arg2)
		{
			Action(argToCast as T, arg1, arg2);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	/// <summary>
	/// The cast type comes last in the type parameter list so that the order matches
	/// Action&lt;TArg1, T&gt;.
	/// </summary>
	public class RearArgCastedAction<TArg1, T> : ArgCastedActionBase<Action<TArg1, T>>, IRearArgCastedAction<TArg1> where T : class
	{
		/// Constructor.
		public RearArgCastedAction()
		{
		}


		public void Invoke(TArg1 arg1, object argToCast)
		{
			Action(arg1, argToCast as T);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	public class RearArgCastedAction<TArg1, TArg2, T> : ArgCastedActionBase<Action<TArg1, TArg2, T>>, IRearArgCastedAction<TArg1, TArg2> where T : class
	{
		/// Constructor.
		public RearArgCastedAction()
		{
		}


		public void Invoke(TArg1 arg1, TArg2 arg2, object argToCast)
		{
			Action(arg1, arg2, argToCast as T);
		}


		Type IArgCastedActionBase.DelegateType
		{ get { return base.DelegateType; } }


		bool IArgCastedActionBase.IsSetuped
		{ get { return base.IsSetuped; } }


		void IArgCastedActionBase.Setup(object method)
		{ base.Setup(method); }
	}


	/// Request action creator.
	public class ArgCastedActionCreator
	{
		/// Constructor.
		public ArgCastedActionCreator()
		{
		}


		///
		/// Uses reflection.
		///
		public static IArgCastedAction Create(Type argType)
		{
			// MakeGenericType throws ArgumentException when argType breaks the class constraint on
			// T, for example a value type such as int.
			var genericType = typeof(ArgCastedAction<>).MakeGenericType(argType);
			return Activator.CreateInstance(genericType) as IArgCastedAction;
		}


		///
		/// Uses reflection.
		///
		public static IFrontArgCastedAction<TArg1> CreateFrontCasted<TArg1>(Type argType)
		{
			var genericType = typeof(FrontArgCastedAction<,>).MakeGenericType(argType, typeof(TArg1));
			return Activator.CreateInstance(genericType) as IFrontArgCastedAction<TArg1>;
		}


		///
		/// Uses reflection.
		///
		public static IFrontArgCastedAction<TArg1, TArg2> CreateFrontCasted<TArg1, TArg2>(Type argType)
		{
			var genericType = typeof(FrontArgCastedAction<,,>).MakeGenericType(argType, typeof(TArg1), typeof(TArg2));
			return Activator.CreateInstance(genericType) as IFrontArgCastedAction<TArg1, TArg2>;
		}


		///
		/// Uses reflection.
		///
		public static IRearArgCastedAction<TArg1> CreateRearCasted<TArg1>(Type argType)
		{
			// Type arguments are assigned by position, so the typed argument goes first and the
			// runtime argType last, the reverse of CreateFrontCasted.
			var genericType = typeof(RearArgCastedAction<,>).MakeGenericType(typeof(TArg1), argType);
			return Activator.CreateInstance(genericType) as IRearArgCastedAction<TArg1>;
		}


		///
		/// Uses reflection.
		///
		public static IRearArgCastedAction<TArg1, TArg2> CreateRearCasted<TArg1, TArg2>(Type argType)
		{
			var genericType = typeof(RearArgCastedAction<,,>).MakeGenericType(typeof(TArg1), typeof(TArg2), argType);
			return Activator.CreateInstance(genericType) as IRearArgCastedAction<TArg1, TArg2>;
		}
	}
}
