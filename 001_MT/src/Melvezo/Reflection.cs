/*
 * Wraps System.Reflection so callers can find types, read and write fields or properties, call
 * methods, build delegates, edit delegate-typed members and construct objects by name. Most public
 * overloads come in two forms. The object form takes the Type from obj.GetType() and passes obj as
 * target; the Type form passes a null target. Both funnel into the private Get, Set, DoInvoke,
 * DoGenericInvoke, AddDelegate and RemoveDelegate near the end. Lookups use ALL_BIND, so public,
 * non-public, instance and static members are all candidates. Get, Set and the invoke helpers
 * throw when nothing is found, while the Find methods return null.
 */
using System;
using System.Reflection;

namespace Melvezo
{
    public static class Reflection
    {
		public const BindingFlags ALL_BIND = 
			BindingFlags.Public | 
			BindingFlags.NonPublic | 
			BindingFlags.Instance | 
			BindingFlags.Static;
		public static readonly Type[] ZERO_TYPE_ARRAY = new Type[0];
		public static readonly object[] ZERO_PARAMS_ARRAY = new object[0];
		public static readonly ParameterModifier[] ZERO_MODIFIER_ARRAY = new ParameterModifier[0];
		/// <summary>
		/// Splitting on both comma and space lets "Foo(Int32, String)" and "Foo(Int32,String)"
		/// yield the same two names.
		/// </summary>
		private static readonly char[] PARAM_SEPARATORS = new char[] { ',', ' ' };
		// Type -----------------------------------------------------
		/// <summary>
		///  모든 어셈블리를 뒤져서 해당 이름의 Type을 찾음.
		/// </summary>
		public static Type FindType(string typeName)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				// Assemblies are tried in the order the AppDomain lists them and the first hit
				// wins. Assembly.GetType needs the namespace-qualified name, so a bare short name
				// finds nothing for a type declared in a namespace.
				Type t = assembly.GetType(typeName, false);
				if (t != null)
				{
					return t;
				}
			}
			return null;
		}
		/// <summary>
		///  특정 어셈블리에서 Type을 찾음.
		/// </summary>
		public static Type FindType(Assembly assem, string typeName)
		{
			return assem.GetType(typeName, false);
		}
		// Member -----------------------------------------------------
		/// <summary>
		///  MemberInfo를 찾음. 맴버는 필드, 프로퍼티, 메서드 3가지 종류가 있음.
		/// </summary>
		public static MemberInfo FindMember(Type t, string memberName)
		{
			// Fields are checked before properties, so a field wins when both share the name.
			// Methods are not searched, and a name that is neither gives null.
			FieldInfo f = t.GetField(memberName, ALL_BIND);
			if (f != null)
				return f;

			return t.GetProperty(memberName, ALL_BIND);
		}
		public static MemberInfo FindMember(object obj, string memberName)
		{
			return FindMember(obj.GetType(), memberName);
		}
		public static MemberInfo FindMember<T>(string memberName)
		{
			return FindMember(typeof(T), memberName);
		}
		/// <summary>
		///  필드, 프로퍼티의 값을 읽어옴.
		/// </summary>
		public static object Get(object obj, string memberName)
		{
			return Get(obj.GetType(), obj, memberName);
		}
		public static T Get<T>(object obj, string memberName)
		{
			return (T)Get(obj.GetType(), obj, memberName);
		}
		public static object Get(Type t, string memberName)
		{
			// These Type overloads pass a null target, which suits static members.
			return Get(t, null, memberName);
		}
		public static T Get<T>(Type t, string memberName)
		{
			return (T)Get(t, null, memberName);
		}
		/// <summary>
		///  필드, 프로퍼티의 값을 설정.
		/// </summary>
		public static void Set(object obj, string memberName, object value)
		{
			Set(obj.GetType(), obj, memberName, value);
		}
		public static void Set<T>(object obj, string memberName, T value)
		{
			Set(obj.GetType(), obj, memberName, value);
		}
		public static void Set(Type t, string memberName, object value)
		{
			Set(t, null, memberName, value);
		}
		public static void Set<T>(Type t, string memberName, T value)
		{
			Set(t, null, memberName, value);
		}
		// Method -----------------------------------------------------
		/// <summary>
		///  메서드 MethodInfo를 구한다.
		/// </summary>
		public static MethodInfo FindMethod(Type t, string methodName)
		{
			// GetMethod with a bare name throws AmbiguousMatchException when several overloads
			// share it. Use the "Name(Type,...)" form or the Type[] overload of
			// FindOverloadedMethod for those.
			return t.GetMethod(methodName, ALL_BIND);
		}
		public static MethodInfo FindMethod(object obj, string methodName)
		{
			return FindMethod(obj.GetType(), methodName);

		}
		public static MethodInfo FindMethod<T>(string methodName)
		{
			return FindMethod(typeof(T), methodName);
		}
		/// <summary>
		/// 복수의 메서드 오버로딩이 있을시, 메서드 이름끝에 (Int32,String) 같이 파라메터를 명시해주면 맞는 타겟을 찾아줌.
		/// </summary>
		public static MethodInfo FindOverloadedMethod(Type t, string methodName)
		{
			// Parameter가 정의 되어 있지 않다면..
			int idx00 = methodName.IndexOf('(');
			int idx01 = methodName.IndexOf(')');
			if (idx00 < 0 || idx01 < 0)
				return null;
			// A ')' before the first '(' is treated as malformed.
			if (idx01 < idx00)
				return null;
			
			// For "Foo(Int32, String)", idx00 is 3, so realName is "Foo" and signature is "Int32,
			// String", which splits into ["Int32","String"]. "Foo()" gives an empty list that
			// matches only parameterless overloads, and anything after ')' is ignored.
			string realName = methodName.Substring(0, idx00);
			string signature = methodName.Substring(idx00 + 1, idx01 - idx00 - 1);
			string[] paramTypeNames = signature.Split(PARAM_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

			MethodInfo[] infos = t.GetMethods(ALL_BIND);
			foreach (MethodInfo info in infos)
			{
				if (info.Name != realName)
					continue;
				if (!CompareParameter(info, paramTypeNames))
					continue;
				// The first overload in GetMethods order whose name and parameter list both match
				// is returned.
				return info;
			}
			return null;
		}
		/// <summary>
		/// 파라메터 Type 정보로 OverLoading된 메서드 찾음.
		/// </summary>
		public static MethodInfo FindOverloadedMethod(Type t, string methodName, params Type[] paramTypes)
		{
			MethodInfo[] infos = t.GetMethods(ALL_BIND);
			foreach (MethodInfo info in infos)
			{
				if (info.Name != methodName)
					continue;
				// Matching uses exact type equality, so passing typeof(object) does not select a
				// method that takes a string.
				if (!CompareParameter(info, paramTypes))
					continue;
				return info;
			}
			return null;
		}
		/// <summary>
		///  메서드 실행.
		/// </summary>
		public static object Invoke(object obj, string methodName, params object[] args)
		{
			return DoInvoke(obj.GetType(), obj, methodName, args);
		}
		public static T Invoke<T>(object obj, string methodName, params object[] args)
		{
			return (T)DoInvoke(obj.GetType(), obj, methodName, args);
		}
		public static object Invoke(Type t, string methodName, params object[] args)
		{
			return DoInvoke(t, null, methodName, args);
		}
		public static T Invoke<T>(Type t, string methodName, params object[] args)
		{
			return (T)DoInvoke(t, null, methodName, args);
		}
		/// <summary>
		///  제네릭 메서드 실행. 제네릭 인자(genericArg)와 함수인수(args) 필요.
		/// </summary>
		public static object GenericInvoke(object obj, string methodName, Type genericArg, params object[] args)
		{
			return DoGenericInvoke(obj.GetType(), obj, methodName, genericArg, args);
		}
		public static T GenericInvoke<T>(object obj, string methodName, Type genericArg, params object[] args)
		{
			return (T)DoGenericInvoke(obj.GetType(), obj, methodName, genericArg, args);
		}
		public static object GenericInvoke(Type t, string methodName, Type genericArg, params object[] args)
		{
			return DoGenericInvoke(t, null, methodName, genericArg, args);
		}
		public static T GenericInvoke<T>(Type t, string methodName, Type genericArg, params object[] args)
		{
			return (T)DoGenericInvoke(t, null, methodName, genericArg, args);
		}
		/// <summary>
		/// GeneralDelegate메서드 핸들.
		/// </summary>
		public static object GetMethodDelegate(Type t, string methodName)
		{
			MethodInfo info = FindMethod(t, methodName);
			Type genType = GeneralDelegate.GetGeneralType(info);
			// throwOnBindFailure false makes CreateDelegate return null instead of throwing when
			// the method cannot bind to the delegate type built from it.
			return Delegate.CreateDelegate(genType, null, info, false);
		}
		public static object GetMethodDelegate(object obj, string methodName)
		{
			MethodInfo info = FindMethod(obj, methodName);
			Type genType = GeneralDelegate.GetGeneralType(info);
			return Delegate.CreateDelegate(genType, obj, info, false);
		}
		public static T GetMethodDelegate<T>(Type t, string methodName)
		{
			MethodInfo info = FindMethod(t, methodName);
			Type genType = GeneralDelegate.GetGeneralType(info);
			// The (object) step lets the Delegate be cast to an unconstrained T; a null delegate
			// comes back as null for a reference-type T.
			return (T)(object)Delegate.CreateDelegate(genType, null, info, false);
		}
		public static T GetMethodDelegate<T>(object obj, string methodName)
		{
			MethodInfo info = FindMethod(obj, methodName);
			Type genType = GeneralDelegate.GetGeneralType(info);
			return (T)(object)Delegate.CreateDelegate(genType, obj, info, false);
		}
		/// <summary>
		///  Delegate 추가/제거
		/// </summary>
		public static Delegate AddDelegate(object obj, string delegateName, object dg)
		{
			return AddDelegate(obj.GetType(), obj, delegateName, dg);
		}
		public static Delegate AddDelegate(Type t, string delegateName, object dg)
		{
			return AddDelegate(t, null, delegateName, dg);
		}
		public static T AddDelegate<T>(object obj, string delegateName, object dg) where T : class
		{
			return AddDelegate(obj.GetType(), obj, delegateName, dg) as T;
		}
		public static T AddDelegate<T>(Type t, string delegateName, object dg) where T : class
		{
			return AddDelegate(t, null, delegateName, dg) as T;
		}
		public static Delegate RemoveDelegate(object obj, string delegateName, object dg)
		{
			return RemoveDelegate(obj.GetType(), obj, delegateName, dg);
		}
		public static Delegate RemoveDelegate(Type t, string delegateName, object dg)
		{
			return RemoveDelegate(t, null, delegateName, dg);
		}
		public static T RemoveDelegate<T>(object obj, string delegateName, object dg) where T : class
		{
			return RemoveDelegate(obj.GetType(), obj, delegateName, dg) as T;
		}
		public static T RemoveDelegate<T>(Type t, string delegateName, object dg) where T : class
		{
			return RemoveDelegate(t, null, delegateName, dg) as T;
		}
		/// <summary>
		/// 신규 클래스 생성.
		/// </summary>
		public static object New(Type t, params object[] args)
		{
			// The constructor is chosen from the runtime types of args, so a null argument throws
			// at GetType. GetConstructor(Type[]) only looks at public instance constructors, and
			// no match returns null.
			Type[] typeArray = new Type[args.Length];
			for (int i = 0; i < typeArray.Length; ++i)
				typeArray[i] = args[i].GetType();
			ConstructorInfo info = t.GetConstructor(typeArray);
			if (info == null)
				return null;
			return info.Invoke(args);
		}
		public static T New<T>(Type t, params object[] args)
		{
			return (T)New(t,args);
		}
		// Implementation -----------------------------------------------------
		private static object Get(Type t, object obj, string memberName)
		{
			MemberInfo info = FindMember(t, memberName);
			if (info == null)
				throw new Exception("No such member: " + t.FullName + "." + memberName);
			return info.GetValue(obj);
		}
		private static void Set(Type t, object obj, string memberName, object value)
		{
			MemberInfo info = FindMember(t, memberName);
			if (info == null)
				throw new Exception("No such member: " + t.FullName + "." + memberName);
			info.SetValue(obj, value);
		}
		private static object DoInvoke(Type t, object obj, string methodName, object[] args)
		{
			bool hasParameter = methodName.IndexOf('(') != -1;
			// A '(' in the name switches to signature matching, as in "Load(String)"; otherwise
			// the bare-name lookup is used.
			MethodInfo info = hasParameter ? FindOverloadedMethod(t, methodName) : FindMethod(t, methodName);
			if (info == null)
				throw new Exception("No such method: " + t.FullName + "." + methodName + (hasParameter ? string.Empty : "()"));
			return info.Invoke(obj, args);
		}
		private static object DoGenericInvoke(Type t, object obj, string methodName, Type genericArg, object[] args)
		{
			bool hasParameter = methodName.IndexOf('(') != -1;
			MethodInfo info = hasParameter ? FindOverloadedMethod(t, methodName) : FindMethod(t, methodName);
			if (info == null)
				throw new Exception("No such method: " + t.FullName + "." + methodName + (hasParameter ? string.Empty : "()"));
			// MakeGenericMethod receives a single type argument, so the target method must declare
			// exactly one generic parameter or it throws ArgumentException.
			MethodInfo gmi = info.MakeGenericMethod(genericArg);
			return gmi.Invoke(obj, args);
		}
		private static bool CompareParameter(MethodInfo info, string[] paramTypeNames)
		{
			ParameterInfo[] paramInfos = info.GetParameters();
			if (paramInfos.Length != paramTypeNames.Length)
				return false;

			for (int i = 0; i < paramInfos.Length; ++i)
			{
				ParameterInfo paramInfo = paramInfos[i];
				string paramTypeName = paramTypeNames[i];
				// Name is the short CLR name such as "Int32". When it differs, the name from
				// GetCodableName is also tried before the overload is rejected.
				if (paramInfo.ParameterType.Name != paramTypeName)
				{
					if (paramInfo.ParameterType.GetCodableName() != paramTypeName)
						return false;
				}
			}
			return true;
		}
		private static bool CompareParameter(MethodInfo info, Type[] paramTypes)
		{
			ParameterInfo[] paramInfos = info.GetParameters();
			if (paramInfos.Length != paramTypes.Length)
				return false;

			for (int i = 0; i < paramInfos.Length; ++i)
				if (paramInfos[i].ParameterType != paramTypes[i])
					return false;
			return true;
		}
		private static Delegate AddDelegate(Type t, object obj, string delegateName, object dg)
		{
			MemberInfo memberInfo = FindMember(t, delegateName);
			Type dgType = memberInfo.GetFieldOrPropertyType();

			// dg is converted to the delegate type declared by the field or property, because that
			// is the type the stored value must have.
			object converted = DelegateEx.Convert(dgType, dg);
			object current = memberInfo.GetValue(obj);
			// An empty member simply receives the converted delegate. Otherwise the two are
			// combined and the result is written back, because delegates are immutable; that new
			// value is returned.
			if (current == null)
			{
				memberInfo.SetValue(obj, converted);
				return (Delegate)converted;
			}
			else
			{
				current = DelegateEx.Combine(current, converted);
				memberInfo.SetValue(obj, current);
				return (Delegate)current;
			}
		}
		private static Delegate RemoveDelegate(Type t, object obj, string delegateName, object dg)
		{
			MemberInfo memberInfo = FindMember(t, delegateName);
			Type dgType = memberInfo.GetFieldOrPropertyType();

			object converted = DelegateEx.Convert(dgType, dg);
			object current = memberInfo.GetValue(obj);
			// Nothing is stored yet, so there is nothing to remove and the member is left
			// untouched.
			if (current == null)
				return null;
			else
			{
				current = DelegateEx.Remove(current, converted);
				// The result of Remove is written back as the member's new value and is also
				// returned.
				memberInfo.SetValue(obj, current);
				return (Delegate)current;
			}
		}
    }
}
