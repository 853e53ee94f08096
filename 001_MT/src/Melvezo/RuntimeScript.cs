/*
 * Calls static methods named by a "Namespace.Class.Method" string through reflection on the
 * runtime assembly's catalog assembly. A call can return nothing, a typed value, or an enumerator
 * wrapped into a Chore. Resolved MethodInfo objects are cached by that string. The whole cache is
 * emptied when the catalog's assembly differs from the one recorded at the last caching. A single
 * entry is evicted when the given arguments or the expected return type no longer fit it.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;

namespace Melvezo
{
	public class RuntimeScript
	{
		/// <summary>
		/// Includes non-public statics so private static methods can be invoked too; instance
		/// methods are never found.
		/// </summary>
		const BindingFlags BIND_FLAGS = (BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic);

		static Dictionary<string, MethodInfo> cachedMethods = new Dictionary<string, MethodInfo>();
		
		/// <summary>
		/// Assembly recorded by the last AddCached; FindCached compares against it to detect a
		/// reload.
		/// </summary>
		static Assembly lastAssembly = null;

		// #. public methods
		// Methods should be static
		// All return types except IEnumerator is available by InvokeWithReturn
		// Usage example:
		//	bool res;
		//	RuntimeScript.InvokeWithReturn("RuntimeScript.ReloadableClass.ReloadThisMethod", out res);
		//	Assert.IsTrue( res );
		public static bool Invoke(string fullMethodName, params object[] parameters)
		{
			MethodInfo methodInfo = FindCached(fullMethodName, null, parameters);
			if(methodInfo == null) {
				string classFullName;
				string methodName;
				if( Parse(fullMethodName, out classFullName, out methodName) == false)
					return false;

				Type type = FindType(classFullName);
				if(type == null) {
					UnityEngine.Debug.LogError("RuntimeScript.Invoke(): No such class found: " + fullMethodName);
					return false;
				}

				methodInfo = FindMethod(type, methodName, parameters);
				if(methodInfo == null) {
					UnityEngine.Debug.LogError("RuntimeScript.Invoke(): No such method. Check method name, static, parameter type: " + fullMethodName);
					return false;
				}
				
				AddCached(fullMethodName, methodInfo);
			}
			
			methodInfo.Invoke(null, parameters);
			return true;
		}
		
		// Return type can't be IEnumerator
		public static bool InvokeWithReturn<T>(string fullMethodName, out T ret, params object[] parameters)
		{
			ret = default(T);
			MethodInfo methodInfo = FindCached(fullMethodName, typeof(T), parameters);
			if(methodInfo == null) {
				string classFullName;
				string methodName;
				if( Parse(fullMethodName, out classFullName, out methodName) == false)
					return false;

				Type type = FindType(classFullName);
				if(type == null) {
					UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): No such class found: " + fullMethodName);
					return false;
				}

				methodInfo = FindMethod(type, methodName, parameters);
				if(methodInfo == null) {
					UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): No such method. Check method name, static, parameter type: " + fullMethodName);
					return false;
				}
				
				// Exact match only: a method returning a subtype of T, or returning int when T is
				// object, is rejected.
				if(methodInfo.ReturnType != typeof(T)) {
					UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): Return type invalid. It should be " + typeof(T).Name + " : " + fullMethodName);
					return false;
				}
			
				AddCached(fullMethodName, methodInfo);
			}
			
			object result = methodInfo.Invoke(null, parameters);
			ret = (T)result;
			return true;
		}

		// Return type can be ONLY IEnumerator
		public static IEnumerator InvokeEnumerator(string fullMethodName, params object[] parameters)
		{
			IEnumerator ret;
			// T is IEnumerator, so only methods declared as returning exactly IEnumerator qualify,
			// not IEnumerable or IEnumerator<T>.
			if( !InvokeWithReturn(fullMethodName, out ret, parameters) )
				return null;
			return ret;
		}


		// Create enumerator directly
		public static Chore CreateChore(string fullMethodName, params object[] parameters)
		{
			IEnumerator enumerator = InvokeEnumerator(fullMethodName, parameters);
			if(enumerator == null)
				return null;
			return Chore.Create(enumerator);
		}

		// Create enumerator and start it instantly
		public static Chore ExecuteChore(string fullMethodName, params object[] parameters)
		{
			IEnumerator enumerator = InvokeEnumerator(fullMethodName, parameters);
			if(enumerator == null)
				return null;
			return Chore.Execute(enumerator);
		}


		// #. internal methods
		static MethodInfo FindCached(string fullMethodName, Type retType, object[] parameters)
		{
			// On an assembly change the whole cache is dropped and the caller resolves afresh;
			// lastAssembly is only updated in AddCached.
			Assembly recent = GameSystem.RuntimeAssembly.Catalog.Assembly;
			if(lastAssembly != recent) {
				cachedMethods.Clear();
				return null;
			}
			
			MethodInfo method = cachedMethods.GetOrDefault(fullMethodName);
			if(method == null)
				return null;
			// Contents can be updated after caching.
			if(!IsParameterTypeValid(method, parameters)) {
				// Removal is needed because the caller then resolves again and AddCached uses
				// Dictionary.Add, which throws on a key already present.
				cachedMethods.Remove(fullMethodName);
				return null;
			}
			
			if(retType != null && method.ReturnType != retType) {
				cachedMethods.Remove(fullMethodName);
				return null;
			}
			return method;
		}
		
		static void AddCached(string fullMethodName, MethodInfo methodInfo)
		{
			lastAssembly = GameSystem.RuntimeAssembly.Catalog.Assembly;
			cachedMethods.Add(fullMethodName, methodInfo);
		}
		
		static bool Parse(string methodName, out string classPart, out string methodPart)
		{
			classPart = null;
			methodPart = null;

			// Splitting at the last dot keeps the namespace in the class part; a name without any
			// dot is rejected.
			int commaIndex = methodName.LastIndexOf('.');
			if(commaIndex == -1) {
				UnityEngine.Debug.LogError("RuntimeScript.Parse(): Method string should contain class part: " + methodName);
				return false;
			}

			methodName.Slice(commaIndex, out classPart, out methodPart);
			
			return true;
		}
		
		static Type FindType(string typeName)
		{
			Assembly dll = GameSystem.RuntimeAssembly.Catalog.Assembly;
			// With throwOnError false an unknown name yields null instead of an exception; the
			// name must include the namespace.
			Type type = dll.GetType(typeName, false);
			return type;
		}

		static MethodInfo FindMethod(Type type, string methodName, object[] parameters)
		{
			MethodInfo[] methods = type.GetMethods(BIND_FLAGS);
			foreach(MethodInfo info in methods) {
				if(info.Name != methodName)
					continue;
				if(!IsParameterTypeValid(info, parameters))
					continue;
				// The first match in GetMethods order wins when several overloads accept the
				// arguments, e.g. a null argument fits any reference-type parameter.
				return info;
			}
			return null; // Not exist 
		}
		
		private static bool IsParameterTypeValid(MethodInfo method, object[] parameters)
		{
			// Counts must be equal exactly: optional parameters and params arrays on the target
			// are not expanded, and an empty argument array matches only parameterless methods.
			ParameterInfo[] parInfos = method.GetParameters();
			// Check parameter cnt
			if(parInfos.Length != parameters.Length)
				return false;
			
			// Check parameters' type
			for(int i = 0; i < parameters.Length; i++) {
				object par = parameters[i];
				Type parType = parInfos[i].ParameterType;
				// null can't be passed for value types like int, Vector3, ...
				if(par == null) {
					// Nullable<T> counts as a value type here, so null is rejected for an int?
					// parameter too.
					if(parType.IsValueType)
						return false;
				}
				// If those are not match exactly, fail
				else
				{
					// Exact runtime type comparison: an int passed where long or object is
					// declared fails, as does a subclass where its base is declared.
					if(par.GetType() != parType)
						return false;
				}
			}
			return true;
		}
	}
}
