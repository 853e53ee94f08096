/*
 * Builds and caches reflection data for state machine classes: each [FSM] method with its event
 * type and delegate type, and each [FSMPart] field, whose class is analyzed in turn. For each
 * state enum type, a method's attributes resolve to state integers, and message-handling methods
 * are indexed by those states. All caches are static and share one lock. Class data is built once
 * per type, and state data once per pair of type and state enum. Instances also track when the
 * current state began.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
	/// FSM<TState>의 기반: 상태 이름으로 전환, 상태 시간, 그리고 [FSM] 메소드 분석.
	///
	/// [FSM] 메소드는 이벤트 하나를 받는다(BeginState, Updating, EndState, Initializing, 또는 메시지).
	/// 상태는 [FSM(State.X)], [FSM(ForAllState = true)], 아니면 메소드 이름으로 정한다.
	/// IEnumerator를 돌려주는 Updating 핸들러는 그 상태 동안 Chore로 돈다.
	/// 메시지(MessageCore)를 받는 메소드는 그 상태에 있는 동안만 GameSystem.Dispatcher에 등록된다.
	public abstract class FSM
	{
		public class ClassInfo
		{
			public class Method
			{
				public MethodInfo Info;
				public Type EventType;
				public Type HandlerType;
				public HandlerAttribute HandlerAttr;
				public bool IsChoreHandler;
				public bool IsDispatcherMessage;
				public bool IsConcurrent;
				public bool IgnoreFinished;
				public FSMAttribute[] Attrs;
				/// <summary>
				/// Filled by AddStateType only for state enums in which the method matches at least
				/// one state.
				/// </summary>
				public Dictionary<Type, List<int>> StateTypeToStateInts = new Dictionary<Type, List<int>>();
			}

			public class Part
			{
				public FieldInfo Field;
				public ClassInfo Class;
			}

			public Type Type;
			public bool IsFormalFSMPart;
			/// <summary>
			/// True when any method is an Updating handler that returns IEnumerator.
			/// </summary>
			public bool IsExistChoreHandler;
			public List<Method> Methods = new List<Method>();
			public List<Part> Parts = new List<Part>();
			public Dictionary<Type, Dictionary<int, List<Method>>> StateIntToDispatcherMethods = new Dictionary<Type, Dictionary<int, List<Method>>>();
		}

		const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// One lock guards both static dictionaries.
		/// </summary>
		private static object lockObj = new object();
		private static Dictionary<Type, ClassInfo> typeToClassInfo = new Dictionary<Type, ClassInfo>();
		private static Dictionary<Type, Func<object>> eventTypeToCreator = new Dictionary<Type, Func<object>>();

		/// 상태가 바뀔 때마다 로그를 남긴다.
		public bool TraceStateChange;
		public string DebugId;

		/// <summary>
		/// Set by ResetStateBeginTime; StateElapsedTime measures from it.
		/// </summary>
		private float stateBeginTime;

		/// 현재 상태에 들어온 뒤 흐른 시간(초).
		public float StateElapsedTime { get { return TimeEx.Time - stateBeginTime; } }

		public abstract string CurrentStateName { get; }

		public abstract bool SwitchTo(string stateName, bool recurrentable = false);

		/// AOT 환경을 위해 이벤트 타입 T의 StateHandler를 미리 만들어 둔다.
		public static void Prepare<T>() where T : class
		{
			lock (lockObj)
			{
				// The indexer overwrites any creator built by reflection, and the lambda names
				// StateHandler<T> directly, so the closed type appears in compiled code rather
				// than coming from MakeGenericType.
				eventTypeToCreator[typeof(T)] = () => new StateHandler<T>();
			}
		}

		protected void ResetStateBeginTime()
		{
			stateBeginTime = TimeEx.Time;
		}

		protected static Func<object> GetStateHandlerCreator(Type eventType)
		{
			lock (lockObj)
			{
				var creator = eventTypeToCreator.GetOrDefault(eventType);
				if (creator == null)
				{
					var handlerType = typeof(StateHandler<>).MakeGenericType(eventType);
					// The closed type is made once per event type and cached; each call of the
					// creator then makes a new handler through Activator.
					creator = () => Activator.CreateInstance(handlerType);
					eventTypeToCreator.Add(eventType, creator);
				}
				return creator;
			}
		}

		protected static ClassInfo GetClassInfo(Type type, Type stateType)
		{
			lock (lockObj)
			{
				// A fresh visiting set for each top-level call, with the lock held for the whole
				// recursion over parts.
				return GetClassInfo(type, stateType, new HashSet<Type>());
			}
		}

		private static ClassInfo GetClassInfo(Type type, Type stateType, HashSet<Type> visiting)
		{
			var classInfo = typeToClassInfo.GetOrDefault(type);
			if (classInfo == null)
			{
				classInfo = CreateClassInfo(type);
				typeToClassInfo.Add(type, classInfo);
			}

			// Stops cycles: if class A has a part of type B and B has a part of type A, A is not
			// entered a second time in one walk.
			if (visiting.Add(type))
			{
				// State data is added once per state enum type and is then reused by later calls.
				if (!classInfo.StateIntToDispatcherMethods.ContainsKey(stateType))
				{
					AddStateType(classInfo, stateType);
				}
				foreach (var part in classInfo.Parts)
				{
					// Classes are cached, so repeated calls assign the same ClassInfo object to
					// each part.
					part.Class = GetClassInfo(part.Field.FieldType, stateType, visiting);
				}
			}
			return classInfo;
		}

		private static ClassInfo CreateClassInfo(Type type)
		{
			var classInfo = new ClassInfo();
			classInfo.Type = type;
			classInfo.IsFormalFSMPart = typeof(FormalFSMPartBase).IsAssignableFrom(type);

			var baseDefinitions = new HashSet<MethodInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var mi in t.GetMethods(MEMBER_FLAGS))
				{
					// Derived classes come first, so the most derived override is kept and base
					// declarations are skipped.
					if (!baseDefinitions.Add(mi.GetBaseDefinition()))
					{
						continue;
					}
					// Inherited attributes count, and every [FSM] attribute on a method is kept.
					var attrs = Attribute.GetCustomAttributes(mi, typeof(FSMAttribute), true) as FSMAttribute[];
					if (attrs == null || attrs.Length == 0)
					{
						continue;
					}
					var method = CreateMethod(mi, attrs);
					if (method != null)
					{
						classInfo.Methods.Add(method);
						classInfo.IsExistChoreHandler |= method.IsChoreHandler;
					}
				}

				foreach (var fi in t.GetFields(MEMBER_FLAGS))
				{
					// Private fields of base classes are found too, because the walk declares each
					// class's own members.
					if (fi.IsDefined(typeof(FSMPartAttribute), true))
					{
						classInfo.Parts.Add(new ClassInfo.Part { Field = fi });
					}
				}
			}
			return classInfo;
		}

		private static ClassInfo.Method CreateMethod(MethodInfo mi, FSMAttribute[] attrs)
		{
			var parameters = mi.GetParameters();
			// Methods that fail this check are logged and left out of Methods.
			if (parameters.Length != 1 || mi.IsGenericMethod)
			{
				UnityEngine.Debug.LogError("FSM.CreateMethod(): [FSM] method should have one event parameter: " + mi.DumpString());
				return null;
			}

			var method = new ClassInfo.Method();
			method.Info = mi;
			method.Attrs = attrs;
			method.EventType = parameters[0].ParameterType;
			method.IsDispatcherMessage = typeof(MessageCore).IsAssignableFrom(method.EventType);
			foreach (var attr in attrs)
			{
				// Flags are combined with OR across attributes: one attribute with Message,
				// Concurrent mode or IgnoreFinished sets it for the method.
				method.IsDispatcherMessage |= attr.Message;
				method.IsConcurrent |= attr.Mode == FlowMode.Concurrent;
				method.IgnoreFinished |= attr.IgnoreFinished;
			}

			if (method.IsDispatcherMessage)
			{
				// Message methods keep their [Handler] attribute, or a default one if none is
				// present; their return type is not checked here.
				method.HandlerAttr = Attribute.GetCustomAttribute(mi, typeof(HandlerAttribute), true) as HandlerAttribute ?? new HandlerAttribute();
				return method;
			}

			if (mi.ReturnType == typeof(IEnumerator))
			{
				// Only an Updating handler may return IEnumerator and run as a chore.
				if (method.EventType != typeof(Updating))
				{
					UnityEngine.Debug.LogError("FSM.CreateMethod(): Only Updating handler can be a chore: " + mi.DumpString());
					return null;
				}
				method.IsChoreHandler = true;
				method.HandlerType = typeof(Func<Updating, IEnumerator>);
			}
			else if (mi.ReturnType == typeof(void))
			{
				method.HandlerType = typeof(Action<>).MakeGenericType(method.EventType);
			}
			else
			{
				UnityEngine.Debug.LogError("FSM.CreateMethod(): [FSM] method should return void or IEnumerator: " + mi.DumpString());
				return null;
			}
			return method;
		}

		private static void AddStateType(ClassInfo classInfo, Type stateType)
		{
			var stateIntToDispatcherMethods = new Dictionary<int, List<ClassInfo.Method>>();
			foreach (var method in classInfo.Methods)
			{
				var stateInts = new List<int>();
				foreach (var attr in method.Attrs)
				{
					CollectStateInts(attr, method.Info.Name, stateType, stateInts);
				}
				// A method with no state in this enum gets no entry in StateTypeToStateInts for
				// it.
				if (stateInts.Count == 0)
				{
					continue;
				}

				// The caller checks ContainsKey before calling AddStateType, so this Add never
				// meets a duplicate state type.
				method.StateTypeToStateInts.Add(stateType, stateInts);
				if (method.IsDispatcherMessage)
				{
					foreach (var stateInt in stateInts)
					{
						List<ClassInfo.Method> methods;
						if (!stateIntToDispatcherMethods.TryGetValue(stateInt, out methods))
						{
							methods = new List<ClassInfo.Method>();
							stateIntToDispatcherMethods.Add(stateInt, methods);
						}
						methods.Add(method);
					}
				}
			}
			classInfo.StateIntToDispatcherMethods.Add(stateType, stateIntToDispatcherMethods);
		}

		private static void CollectStateInts(FSMAttribute attr, string methodName, Type stateType, List<int> stateInts)
		{
			if (attr.ForAllState)
			{
				foreach (var value in Enum.GetValues(stateType))
				{
					// Convert.ToInt32 throws OverflowException for enum values outside int range.
					AddStateInt(stateInts, Convert.ToInt32(value));
				}
				return;
			}

			if (attr.State != null)
			{
				// A state of another enum type adds nothing here, so several attributes can target
				// states of different enums.
				if (attr.State.GetType() == stateType)
				{
					AddStateInt(stateInts, Convert.ToInt32(attr.State));
				}
				return;
			}

			// 상태가 지정되지 않으면 메소드 이름이 상태 이름이다.
			if (Enum.IsDefined(stateType, methodName))
			{
				// The name match is case-sensitive: a method named Idle matches the enum value
				// Idle, but one named idle does not.
				AddStateInt(stateInts, Convert.ToInt32(Enum.Parse(stateType, methodName)));
			}
		}

		private static void AddStateInt(List<int> stateInts, int stateInt)
		{
			// Keeps each state once, even when several attributes list it.
			if (!stateInts.Contains(stateInt))
			{
				stateInts.Add(stateInt);
			}
		}
	}
}
