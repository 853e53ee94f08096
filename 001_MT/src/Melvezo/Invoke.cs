/*
 * Calls an instance method by name through a typed delegate. When the method is missing or its
 * signature does not fit, it logs an error and skips the call.
 */
using System;
using System.Reflection;

namespace Melvezo
{
	public class Invoke
	{
		public static void CallAction(object obj,string name)
		{
			Action a = GetMethod<Action>(obj,name);
			if(a != null)
				a();
		}
		public static void CallAction<T1>(object obj,string name,T1 arg1)
		{
			Action<T1> a = GetMethod<Action<T1>>(obj,name);
			if(a != null)
				a(arg1);
		}
		public static void CallAction<T1,T2>(object obj,string name,T1 arg1,T2 arg2)
		{
			Action<T1,T2> a = GetMethod<Action<T1,T2>>(obj,name);
			if(a != null)
				a(arg1,arg2);
		}
		// Implementation -----------------------------------------------------
		private static T GetMethod<T>(object obj,string name) where T : class
		{
			Type t = obj.GetType();
			MethodInfo info = t.GetMethod(name,BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance);
			if(info == null)
			{
				LogSystem.Error("Invoke.GetMethod(): No such method: " + t.Name + "." + name + "()");
				return null;
			}
			// With throwOnBindFailure false, CreateDelegate returns null instead of throwing when
			// the signature does not match T, and the check below logs that case.
			T a = Delegate.CreateDelegate(typeof(T),obj,info,false) as T;
			if(a == null)
			{
				LogSystem.Error("Invoke.GetMethod(): Signature Invalid: " + t.Name + "." + name + "()");
				return null;
			}
			return a;
		}
	}
}
