/*
 * A generic state machine over the enum TState: it finds handler methods on a context object and
 * on its FSMPart fields by reflection, then sends each routed event to the handler registered for
 * the current state. Setup parses the context into per-event state handlers, per-state coroutine
 * factories and per-state dispatcher handlers, then enters the start state. A state change is
 * requested with SwitchTo and applied by CheckNextState once no routing or switch is in progress.
 * Each switch routes EndState in the old state, moves the dispatcher registrations, and routes
 * BeginState in the new state. The FSMPart bases share one setup sequence that undoes injection
 * when OnSetup fails.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melvezo
{
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class FSMAttribute : Attribute
	{
		public object State;
		public bool ForAllState;
		public FlowMode Mode;
		public bool Message;	// 메시지 핸들러: 이 상태에 있는 동안만 Dispatcher에 등록한다.
		public bool IgnoreFinished;
		public FSMAttribute() { }
		public FSMAttribute(object state) { State = state; }
	}

	/// FSM 하위 객체임을 알려주기 위한 Attribute.
	/// FSM이 생성시 이 Attribute가 선언된 멤버 변수는 FSM의 하위 개체로 인식하고 초기화한다.
	[MeansImplicitUse(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign)]
	[AttributeUsage(AttributeTargets.Field)]
	public class FSMPartAttribute : PartAttribute
	{
		public FSMPartAttribute() : this(null) { }
		public FSMPartAttribute(object filter) : base(filter) { }
	}

	/// FSM 하위 클래스들이 구현해야 하는 추상 기반 클래스
	public abstract class FSMPartBase : EntityBase
	{
		public FSM Fsm { get; set; }
	}

	public abstract class FSMPart : FSMPartBase, IResettableEntity
	{
		protected abstract bool OnSetup();

		/// <summary>
		/// Cleanup runs first, so a repeated call starts clean. When OnSetup returns false,
		/// OnCleanup runs and the injection is undone, so the part is neither registered with
		/// EntitySystem nor marked initialized.
		/// </summary>
		public void Setup()
		{
			Cleanup();
			GameSystem.Inject(this);
			if (OnSetup() == false) {
				OnCleanup();
				GameSystem.Uninject(this);
				return;
			}
			EntitySystem.Register(this);
			IsInitialized = true;
		}
	}

	public abstract class FSMPart<T1> : FSMPartBase, IResettableEntity<T1>
	{
		protected abstract bool OnSetup(T1 arg1);

		/// <summary>
		/// Same sequence as the parameterless Setup, with arg1 forwarded to OnSetup.
		/// </summary>
		public void Setup(T1 arg1)
		{
			Cleanup();
			GameSystem.Inject(this);
			if (OnSetup(arg1) == false) {
				OnCleanup();
				GameSystem.Uninject(this);
				return;
			}
			EntitySystem.Register(this);
			IsInitialized = true;
		}
	}

	public abstract class FSMPart<T1, T2> : FSMPartBase, IResettableEntity<T1, T2>
	{
		protected abstract bool OnSetup(T1 arg1, T2 arg2);

		public void Setup(T1 arg1, T2 arg2)
		{
			Cleanup();
			GameSystem.Inject(this);
			if (OnSetup(arg1, arg2) == false) {
				OnCleanup();
				GameSystem.Uninject(this);
				return;
			}
			EntitySystem.Register(this);
			IsInitialized = true;
		}
	}

	public abstract class FSMPart<T1, T2, T3> : FSMPartBase, IResettableEntity<T1, T2, T3>
	{
		protected abstract bool OnSetup(T1 arg1, T2 arg2, T3 arg3);

		public void Setup(T1 arg1, T2 arg2, T3 arg3)
		{
			Cleanup();
			GameSystem.Inject(this);
			if (OnSetup(arg1, arg2, arg3) == false) {
				OnCleanup();
				GameSystem.Uninject(this);
				return;
			}
			EntitySystem.Register(this);
			IsInitialized = true;
		}
	}

	public class FSM<TState> : FSM
		where TState : struct
	{
		/// <summary>
		/// Pairs a dispatcher-message method with the delegate built for it once during parsing, so
		/// Unregister passes the same delegate instance that Register added.
		/// </summary>
		private struct DispatcherHandler
		{
			public ClassInfo.Method Method;
			public Delegate Handler;
		}

		/// <summary>
		/// One StateHandler per event type; Route looks it up by the event's runtime type and lets
		/// it pick the method for the current state int.
		/// </summary>
		private Dictionary<Type, StateHandler> eventToStateHandler = new Dictionary<Type, StateHandler>();
		private ClassInfo contextInfo;
		/// <summary>
		/// Static fields of a generic class exist once per TState, so the first FSM of an enum
		/// builds these tables and every later FSM of that enum shares them.
		/// </summary>
		private static Dictionary<string, TState> stringToState;
		private static Dictionary<int, string> stateIntToString;
		/// <summary>
		/// Per state, the factory for the coroutine that an Updating route wraps in a Chore; a
		/// state keeps only its first factory.
		/// </summary>
		private Dictionary<int, Func<Updating, IEnumerator>> stateIntToFactory = new Dictionary<int, Func<Updating, IEnumerator>>();
		/// <summary>
		/// Dispatcher handlers that stay registered with GameSystem.Dispatcher only while the FSM
		/// is in the keyed state.
		/// </summary>
		private Dictionary<int, List<DispatcherHandler>> stateIntToHandlers = new Dictionary<int, List<DispatcherHandler>>();
		/// <summary>
		/// States whose Updating handler keeps running while the state's chore exists.
		/// </summary>
		private HashSet<int> concurrentStateInts = new HashSet<int>();
		/// <summary>
		/// Filled only from Updating handlers that carry IgnoreFinished.
		/// </summary>
		private HashSet<int> ignoreFinishedStateInts = new HashSet<int>();

		public bool IsInitialized { get; protected set; }
		public TState PrevState { get; protected set; }
		public TState CurrentState { get; protected set; }
		public override string CurrentStateName { get { return StateIntToName(currentStateInt); } }

		/// <summary>
		/// Parsing and part assembly come first so the handlers exist. Register activates the start
		/// state's dispatcher handlers before Initializing is routed, and the state clock is reset
		/// before BeginState. A second call cleans up without routing EndState.
		/// </summary>
		public void Setup(object contextObj, TState startState)
		{
			if (IsInitialized) {
				Cleanup(false);
			}
			Parse(contextObj);
			Assemble();
			PrevState = startState;
			CurrentState = startState;
			nextState = reservedState = startState;
			currentStateInt = BitConvert.Enum32ToInt(startState);
			reservedStateInt = nextStateInt = currentStateInt;
			isRecurrentSwitch = false;
			isSwitching = false;
			IsInitialized = true;
			Register();
			Route(Singleton<Initializing>.Single);
			ResetStateBeginTime();
			Route(Singleton<BeginState>.Single);
		}

		/// <summary>
		/// With advanceToEndState set, EndState is routed unless Cleanup is called from an EndState
		/// handler during a switch, so EndState is not delivered twice; DoSwitching then sees
		/// IsInitialized false and stops before entering the next state.
		/// </summary>
		public void Cleanup(bool advanceToEndState = false)
		{
			if (IsInitialized == false) {
				return;
			}
			if (TraceStateChange) {
				Debug.LogFormat("{0}:{1}: {2} => Cleanup!", DebugId, typeof(TState).FullName, CurrentState);
			}
			if (isSwitching == false || isSwtichingInEndState == false) {
				if (advanceToEndState) {
					Route(Singleton<EndState>.Single);
				}
			}
			// Unregister reads currentStateInt, so it removes the dispatcher handlers of the state
			// being left.
			Unregister();
			Smart.Cleanup(ref updatingChore);
			updatingFinished = false;
			updatingChoreFinished = null;
			CleanupParts();
			IsInitialized = false;
		}

		/// <summary>
		/// The type check sends Updating through the overload that drives the state's chore; with e
		/// typed as object, Route(e) would pick the general overload and bypass the chore.
		/// CheckNextState then applies any switch that a handler requested.
		/// </summary>
		public void Input(object e)
		{
			if (e.GetType() == typeof(Updating)) { // light coding
				Route(Singleton<Updating>.Single);
			} else {
				Route(e);
			}
			CheckNextState();
		}

		public void Input<TEvent>()
			where TEvent : Singleton<TEvent>, new()
		{
			Input(Singleton<TEvent>.Single);
		}

		public void Update()
		{
			Route(Singleton<Updating>.Single);
			CheckNextState();
		}

		/// <summary>
		/// There are three paths. During a switch, the request is stored as reservedState for
		/// CheckNextState's retry loop. Inside a handler, or while the updating chore is on the
		/// stack, only nextState is stored, and the switch happens after routing or when the chore
		/// finishes. Otherwise the switch happens at once.
		/// </summary>
		public bool SwitchTo(TState nextState_, bool recurrentable = false)
		{
			if (isSwitching) {
				if (recurrentable) {
					Debug.LogError("FSM.SwitchTo(): Can't switch recurrently while switching. Current: " + CurrentState + " / Next: " + nextState + " / SwitchTo: " + nextState_);
					return false;
				}
				reservedState = nextState_;
				reservedStateInt = BitConvert.Enum32ToInt(nextState_);
				// reservedState now equals the target of the switch in progress, so the retry loop
				// will not switch again.
				if (reservedStateInt == nextStateInt) {
					Debug.LogWarning("FSM.SwitchTo(): Already switching. Current: " + CurrentState + " / Next: " + nextState + " / SwitchTo: " + nextState_);
					return false;
				}
				return true;
			}
			nextState = nextState_;
			reservedStateInt = nextStateInt = BitConvert.Enum32ToInt(nextState);
			// recurrentable lets a request for the current state re-enter it; CheckNextState
			// otherwise ignores a request where next equals current.
			isRecurrentSwitch = recurrentable;
			if (routing) {
				return false;
			}
			if (updatingChore != null && updatingChore.IsOnStack) {
				// The switch is deferred to UpdatingChoreFinished, which detaches itself and calls
				// CheckNextState.
				updatingChore.OnFinished += updatingChoreFinished;
				return false;
			}
			return CheckNextState();
		}

		public override bool SwitchTo(string stateName, bool recurrentable = false)
		{
			TState state;
			// Names come from the table built by ParseStateType; an unknown name is logged and
			// gives false.
			if (stringToState.TryGetValue(stateName, out state) == false) {
				Debug.LogError("FSM.SwitchTo(): No such state: " + stateName);
				return false;
			}
			return SwitchTo(state, recurrentable);
		}

		private void Parse(object obj)
		{
			// Setting up again with the same context object keeps the tables already parsed.
			if (context == obj) {
				return;
			}
			context = obj;
			eventToStateHandler.Clear();
			stateIntToFactory.Clear();
			stateIntToHandlers.Clear();
			concurrentStateInts.Clear();
			ignoreFinishedStateInts.Clear();
			ParseStateType();
			ParseHandlers();
		}

		/// <summary>
		/// Handler exceptions are logged and swallowed, so routing is reset and the FSM keeps
		/// running. While routing is true, SwitchTo only records the target.
		/// </summary>
		private void Route(object evt)
		{
			routing = true;
			try {
				var eventType = evt.GetType();
				var handler = eventToStateHandler.GetOrDefault(eventType);
				if (handler != null) {
					handler.Dispatch(currentStateInt, evt);
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}
			routing = false;
		}

		/// <summary>
		/// The first Updating route in a state creates the chore from that state's factory and
		/// executes it. Later routes advance it with CustomUpdate until DoSwitching or Cleanup
		/// removes it.
		/// </summary>
		private void Route(Updating evt)
		{
			routing = true;
			if (updatingChore != null) {
				updatingChore.CustomUpdate();
			} else {
				var factory = stateIntToFactory.GetOrDefault(currentStateInt);
				if (factory != null) {
					updatingChore = Chore.Create(factory(Singleton<Updating>.Single));
					updatingChore.CustomExecute();
				}
			}
			// Concurrent: the Updating handler runs beside the updating chore. IgnoreFinished: the handler is done after one call.
			if ((updatingChore == null || concurrentStateInts.Contains(currentStateInt)) && updatingFinished == false) {
				try {
					var handler = eventToStateHandler.GetOrDefault(typeof(Updating));
					if (handler != null) {
						handler.Dispatch(currentStateInt, Singleton<Updating>.Single);
					}
				} catch (Exception e) {
					Debug.LogException(e);
				}
				updatingFinished = ignoreFinishedStateInts.Contains(currentStateInt);
			}
			routing = false;
		}

		/// <summary>
		/// Example: while switching from A to B, an EndState handler calls SwitchTo(C).
		/// reservedStateInt becomes C while nextStateInt stays B, so after DoSwitching lands in B
		/// the loop sets next to C and switches again. More than 100 retries logs an error and
		/// stops.
		/// </summary>
		private bool CheckNextState()
		{
			if (nextStateInt == currentStateInt && isRecurrentSwitch == false) {
				return false;
			}
			isRecurrentSwitch = false;
			DoSwitching();
			var loopDetector = 0;
			while (reservedStateInt != nextStateInt) {
				if (++loopDetector > 100) {
					Debug.LogError("FSM.CheckNextState(): Infinite switching detected.");
					return true;
				}
				// Retry State Switching.
				nextState = reservedState;
				nextStateInt = reservedStateInt;
				DoSwitching();
			}
			return true;
		}

		/// <summary>
		/// EndState is routed while CurrentState is still the old state; then the state fields move
		/// and BeginState is routed in the new state.
		/// </summary>
		private void DoSwitching()
		{
			if (TraceStateChange) {
				Debug.LogFormat("{0}:{1}: {2} => {3}", DebugId, typeof(TState).FullName, CurrentState, nextState);
			}
			// The old state's chore and its IgnoreFinished flag are dropped so the new state
			// starts fresh.
			Smart.Cleanup(ref updatingChore);
			updatingFinished = false;
			isSwitching = true;
			isSwtichingInEndState = true;
			Route(Singleton<EndState>.Single);
			// An EndState handler may have called Cleanup; in that case the switch ends here.
			if (IsInitialized == false) {
				return;
			}
			var isReenter = nextStateInt == currentStateInt;
			// Re-entering the same state keeps its dispatcher registrations in place.
			if (isReenter == false) {
				Unregister();
			}
			PrevState = CurrentState;
			CurrentState = nextState;
			currentStateInt = nextStateInt;
			if (isReenter == false) {
				Register();
			}
			ResetStateBeginTime();
			isSwtichingInEndState = false;
			Route(Singleton<BeginState>.Single);
			isSwitching = false;
		}

		/// <summary>
		/// Enum names map to values for SwitchTo(string), and ordinals map to names for
		/// CurrentStateName. A duplicate name or two names sharing one ordinal is logged.
		/// </summary>
		private void ParseStateType()
		{
			if (stringToState != null) {
				return;
			}
			stringToState = new Dictionary<string, TState>();
			stateIntToString = new Dictionary<int, string>();
			var valueType = typeof(TState);
			var enumValues = Enum.GetValues(valueType);
			for (var i = 0; i < enumValues.Length; i++) {
				var enumValue = enumValues.GetValue(i);
				var enumString = enumValue.ToString();
				if (stringToState.TryAdd(enumString, (TState)enumValue) == false) {
					Debug.LogError("FSM.ParseStateType(): StateType invalid: " + valueType.FullName);
				}
				if (stateIntToString.TryAdd((int)enumValue, enumString) == false) {
					Debug.LogError("FSM.ParseStateType(): StateType has same ordinal value: " + valueType.FullName);
				}
			}
		}

		private void ParseHandlers()
		{
			// Handlers come from the context and from each FSMPart field; a null part field is
			// logged and skipped.
			contextInfo = GetClassInfo(context.GetType(), typeof(TState));
			ParseFSMEventHandler(contextInfo, context);
			ParseDispatcherHandlers(contextInfo, context);
			for (var i = 0; i < contextInfo.Parts.Count; i++) {
				var fsmPart = contextInfo.Parts[i];
				var fsmPartObj = fsmPart.Field.GetValue(context);
				if (fsmPartObj == null) {
					Debug.LogError("FSM.ParseFSMEventHandlers(): FSMPart is NULL: " + fsmPart.Field.DumpString());
					continue;
				}
				ParseFSMEventHandler(fsmPart.Class, fsmPartObj);
				ParseDispatcherHandlers(fsmPart.Class, fsmPartObj);
			}
			// The chore-finished callback exists only when the context class has chore handlers.
			if (contextInfo.IsExistChoreHandler) {
				updatingChoreFinished = UpdatingChoreFinished;
			}
		}

		private void ParseFSMEventHandler(ClassInfo classInfo, object obj)
		{
			for (var i = 0; i < classInfo.Methods.Count; i++) {
				var method = classInfo.Methods[i];
				if (method.IsDispatcherMessage) {
					continue;
				}
				// throwOnBindFailure is false, so a signature mismatch gives null and the method
				// is skipped with a log.
				var handler = Delegate.CreateDelegate(method.HandlerType, obj, method.Info, false);
				if (handler == null) {
					Debug.LogError("FSM.ParseFSMEventHandlers(): CreateDelegate() Failed: " + method.Info.DumpString());
					continue;
				}
				var stateIntList = method.StateTypeToStateInts.GetOrDefault(typeof(TState));
				if (stateIntList == null) {
					continue;
				}
				// Chore handlers become per-state coroutine factories; TryAdd keeps the first
				// factory and logs any later duplicate.
				if (method.IsChoreHandler) {
					for (var j = 0; j < stateIntList.Count; ++j) {
						if (stateIntToFactory.TryAdd(stateIntList[j], (Func<Updating, IEnumerator>)handler) == false) {
							Debug.LogError("FSM.ParseFSMEventHandlers(): Handler Duplicated: " + method.Info.DumpString());
						}
						if (method.IsConcurrent) {
							concurrentStateInts.Add(stateIntList[j]);
						}
					}
				} else {
					// Other handlers are grouped under one StateHandler per event type, created on
					// first use.
					var stateHandler = eventToStateHandler.GetOrDefault(method.EventType) ?? CreateStateHandler(method.EventType);
					for (var j = 0; j < stateIntList.Count; ++j) {
						if (stateHandler.Add(stateIntList[j], handler) == false) {
							Debug.LogError("FSM.ParseFSMEventHandlers(): Handler Duplicated: " + method.Info.DumpString());
						}
						if (method.IgnoreFinished && method.EventType == typeof(Updating)) {
							ignoreFinishedStateInts.Add(stateIntList[j]);
						}
					}
				}
			}
		}

		private StateHandler CreateStateHandler(Type eventType)
		{
			var creator = GetStateHandlerCreator(eventType);
			var handler = creator() as StateHandler;
			eventToStateHandler.Add(eventType, handler);
			return handler;
		}

		private void ParseDispatcherHandlers(ClassInfo classInfo, object obj)
		{
			// Delegates are created here once per state and method, so Register and Unregister
			// reuse the same instances.
			var stateIntToDispatcherMethods = classInfo.StateIntToDispatcherMethods.GetOrDefault(typeof(TState));
			if (stateIntToDispatcherMethods == null) {
				return;
			}
			foreach (var stateMethodPair in stateIntToDispatcherMethods) {
				var dispatcherHandlers = stateIntToHandlers.GetOrDefault(stateMethodPair.Key);
				if (dispatcherHandlers == null) {
					dispatcherHandlers = new List<DispatcherHandler>();
					stateIntToHandlers.Add(stateMethodPair.Key, dispatcherHandlers);
				}

				for(var i = 0; i< stateMethodPair.Value.Count; ++i) {
					var dispatcherHandler = new DispatcherHandler();
					dispatcherHandler.Method = stateMethodPair.Value[i];
					dispatcherHandler.Handler = DispatcherRegistry.CreateHandler(obj, dispatcherHandler.Method.Info);
					dispatcherHandlers.Add(dispatcherHandler);
				}
			}
		}

		/// <summary>
		/// Gives each part a back-reference to this FSM; formal parts also receive the context and
		/// are set up here, after Parse has read the part fields.
		/// </summary>
		private void Assemble()
		{
			for (var i = 0; i < contextInfo.Parts.Count; i++) {
				var fsmPart = contextInfo.Parts[i];
				var obj = fsmPart.Field.GetValue(context);
				var part = obj as FSMPartBase;
				part.Fsm = this;
				if (fsmPart.Class.IsFormalFSMPart) {
					var fsmPartT = obj as FormalFSMPartBase;
					fsmPartT.SetContext(context);
					fsmPartT.Setup();
				}
			}
		}

		private void CleanupParts()
		{
			for (var i = 0; i < contextInfo.Parts.Count; i++) {
				var fsmPart = contextInfo.Parts[i];
				var obj = fsmPart.Field.GetValue(context);
				var part = obj as FSMPartBase;
				part.Cleanup();
			}
		}

		/// <summary>
		/// DoSwitching calls Unregister while currentStateInt still holds the old state and calls
		/// Register after it moves, so only the current state's handlers stay registered.
		/// </summary>
		private void Register()
		{
			var dispatcherHandlers = stateIntToHandlers.GetOrDefault(currentStateInt);
			if (dispatcherHandlers == null) {
				return;
			}
			for(var i=0; i<dispatcherHandlers.Count; ++i) {
				var dispatcherHandler = dispatcherHandlers[i];
				var method = dispatcherHandler.Method;
				GameSystem.Dispatcher.Register(method.EventType, dispatcherHandler.Handler, method.HandlerAttr.Filter, method.HandlerAttr.Desc);
			}
		}

		private void Unregister()
		{
			var dispatcherHandlers = stateIntToHandlers.GetOrDefault(currentStateInt);
			if (dispatcherHandlers == null) {
				return;
			}
			for (var i = 0; i < dispatcherHandlers.Count; ++i) {
				var dispatcherHandler = dispatcherHandlers[i];
				var method = dispatcherHandler.Method;
				GameSystem.Dispatcher.Unregister(method.EventType, dispatcherHandler.Handler, method.HandlerAttr.Filter, method.HandlerAttr.Desc);
			}
		}

		private string StateIntToName(int value)
		{
			return stateIntToString.GetOrDefault(currentStateInt);
		}

		/// <summary>
		/// Removes itself from the chore's OnFinished before applying the pending switch, so it
		/// runs once for each deferral.
		/// </summary>
		private void UpdatingChoreFinished(Chore c)
		{
			c.OnFinished -= updatingChoreFinished;
			CheckNextState();
		}

		// Cache
		private TState nextState;
		private int currentStateInt;
		private int nextStateInt;
		/// <summary>
		/// Target requested while a switch is in progress; it differs from nextState until
		/// CheckNextState retries with it.
		/// </summary>
		private TState reservedState;
		private int reservedStateInt;
		private bool isRecurrentSwitch;
		private object context;
		/// <summary>
		/// True during Route; SwitchTo then leaves the switch to the CheckNextState that follows
		/// routing.
		/// </summary>
		private bool routing;
		private bool isSwitching;
		/// <summary>
		/// True while DoSwitching routes EndState; Cleanup checks it so EndState is not routed
		/// again.
		/// </summary>
		private bool isSwtichingInEndState;
		private Chore updatingChore;
		/// <summary>
		/// Set after an IgnoreFinished Updating handler has run; reset on every switch and on
		/// Cleanup.
		/// </summary>
		private bool updatingFinished;
		private Action<Chore> updatingChoreFinished;
	}
}
