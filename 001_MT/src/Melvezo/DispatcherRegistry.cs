/*
 * Caches, per class, the list of [Handler] methods that Dispatcher registers. The list is built by
 * reflection on first request and shared between threads under one lock. CreateClassInfo walks the
 * class and its bases, keeps one entry per overridden method and skips [FSM] methods. It rejects
 * methods that lack a single MessageCore parameter or have an unsupported return type.
 * CreateHandler later turns a cached method into a delegate whose type follows its return type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	/// 클래스별 [Handler] 메소드 목록의 저장소. 여러 Cord(스레드)가 같이 쓴다.
	public static class DispatcherRegistry
	{
		public class HandlerInfo
		{
			public MethodInfo MethodInfo;
			public HandlerAttribute Attribute;
			/// <summary>
			/// The parameter type, which Dispatcher uses as the key of the handler group.
			/// </summary>
			public Type MessageType;
		}

		public class ClassInfo
		{
			public Type Type;
			public List<HandlerInfo> Handlers = new List<HandlerInfo>();
		}

		const BindingFlags METHOD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// Guards typeToClassInfo; every read and write takes it.
		/// </summary>
		static object lockObj = new object();
		static Dictionary<Type, ClassInfo> typeToClassInfo = new Dictionary<Type, ClassInfo>();

		public static void Initialize()
		{
			Cleanup();
		}

		public static void Cleanup()
		{
			lock (lockObj)
			{
				typeToClassInfo.Clear();
			}
		}

		public static ClassInfo GetClassInfo(Type t)
		{
			// The whole build runs inside the lock, so concurrent first calls for one type build
			// it only once.
			lock (lockObj)
			{
				var classInfo = typeToClassInfo.GetOrDefault(t);
				if (classInfo == null)
				{
					classInfo = CreateClassInfo(t);
					typeToClassInfo.Add(t, classInfo);
				}
				return classInfo;
			}
		}

		/// 핸들러 메소드의 delegate: Action<T>, Func<T, bool>(true면 전달 중단), Func<T, IEnumerator>(Chore로 실행).
		public static Delegate CreateHandler(object target, MethodInfo mi)
		{
			// Reads parameter 0, so a method without parameters throws here.
			return CreateHandler(target, mi, mi.GetParameters()[0].ParameterType);
		}

		public static Delegate CreateHandler(object target, MethodInfo mi, Type messageType)
		{
			// void gives Action<T>, bool gives Func<T, bool>, IEnumerator gives Func<T,
			// IEnumerator>; any other return type is logged and gives null.
			var dgType = GetHandlerType(mi.ReturnType, messageType);
			if (dgType == null)
			{
				UnityEngine.Debug.LogError("DispatcherRegistry.CreateHandler(): Invalid return type: " + mi.DumpString());
				return null;
			}
			return Delegate.CreateDelegate(dgType, target, mi);
		}

		static Type GetHandlerType(Type retType, Type messageType)
		{
			if (retType == typeof(void))
				return typeof(Action<>).MakeGenericType(messageType);
			if (retType == typeof(bool))
				return typeof(Func<,>).MakeGenericType(messageType, typeof(bool));
			if (retType == typeof(IEnumerator))
				return typeof(Func<,>).MakeGenericType(messageType, typeof(IEnumerator));
			return null;
		}

		static ClassInfo CreateClassInfo(Type t)
		{
			var classInfo = new ClassInfo();
			classInfo.Type = t;

			// 기반 클래스의 private 핸들러까지 찾는다. 재정의된 메소드는 한 번만.
			var baseDefinitions = new HashSet<MethodInfo>();
			// Walks from the class itself up to, but not into, object, so private handlers of base
			// classes are found as well.
			for (var type = t; type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (var mi in type.GetMethods(METHOD_FLAGS))
				{
					// GetBaseDefinition maps an override to its root declaration; since derived
					// classes are visited first, the most derived override is kept and the base
					// declarations are skipped.
					if (!baseDefinitions.Add(mi.GetBaseDefinition()))
						continue;

					// Inherited attributes count, so an override keeps the base method's
					// [Handler]; only the first attribute found is used.
					var attrs = Attribute.GetCustomAttributes(mi, typeof(HandlerAttribute), true);
					if (attrs.Length == 0)
						continue;
					var attr = (HandlerAttribute)attrs[0];

					// [FSM] 핸들러는 FSM이 상태에 따라 등록한다.
					if (Attribute.IsDefined(mi, typeof(FSMAttribute), true))
						continue;

					var parameters = mi.GetParameters();
					// The single parameter must be a MessageCore type, and generic methods are
					// refused because no closed delegate could be built.
					if (parameters.Length != 1 || !typeof(MessageCore).IsAssignableFrom(parameters[0].ParameterType) || mi.IsGenericMethod)
					{
						UnityEngine.Debug.LogError("DispatcherRegistry.CreateClassInfo(): Handler should have one message parameter: " + mi.DumpString());
						continue;
					}

					if (GetHandlerType(mi.ReturnType, parameters[0].ParameterType) == null)
					{
						UnityEngine.Debug.LogError("DispatcherRegistry.CreateClassInfo(): Handler should return void, bool or IEnumerator: " + mi.DumpString());
						continue;
					}

					var info = new HandlerInfo();
					info.MethodInfo = mi;
					info.Attribute = attr;
					info.MessageType = parameters[0].ParameterType;
					classInfo.Handlers.Add(info);
				}
			}
			return classInfo;
		}
	}
}
