/*
 * WaitFor is a static factory for the objects a chore yields to pause until something happens: a
 * frame tick, a span of scaled, game or real time, a message or reply from the dispatcher, a Unity
 * async load or WWW download, an HTTP request, a tween finishing, another chore finishing, or a
 * delegate or event firing. Most factories build a fresh signal or enumerator, while FixedUpdate,
 * OnDisplaying and Seconds hand back what ChoreInstructionDepot provides. PeriodicChore builds on
 * it by starting a chore whose endless loop yields WaitFor.Seconds and then runs a callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using DG.Tweening;
using Melvezo;
using BestHTTP;

namespace Melvezo
{
	public class PeriodicChore
	{
		/// <summary>
		/// The chore never ends by itself, and the first call comes only after a full period
		/// because the wait precedes the action. For example, period 2 runs action at about 2, 4
		/// and 6 seconds after start.
		/// </summary>
		public static Chore Execute(float period, System.Action action)
		{
			return Chore.Execute(() => PeriodicExecute(period, action));
		}

		static System.Collections.IEnumerator PeriodicExecute(float period, System.Action action)
		{
			while (true)
			{
				yield return WaitFor.Seconds(period);
				action();
			}
		}
	}

	public class WaitFor : object
	{
		/// <summary>
		/// You don't use caching in this Update, because Update is absolutely dynamic.
		/// </summary>
		public static ChoreInstruction Update()
		{
			return null;
		}

		/// <summary>
		/// Returns pseudo WaitForFixedUpdate()
		/// </summary>
		public static ChoreInstruction FixedUpdate()
		{
			return ChoreInstructionDepot.WaitForFixedUpdate;
		}

		/// <summary>
		/// Returns pseudo WaitForEndOfFrame()
		/// </summary>
		public static ChoreInstruction OnDisplaying()
		{
			return ChoreInstructionDepot.WaitForOnDisplaying;
		}

		/// <summary>
		/// Returns WaitForSeconds(seconds) cached object.
		/// </summary>
		public static ChoreInstruction Seconds(float time)
		{
			// No instruction is built here; the depot's object has its Time overwritten with the
			// requested duration before being yielded.
			var i = ChoreInstructionDepot.WaitForSeconds;
			i.Time = time;
			return i;
		}

		/// <summary>
		/// Waits real (unscaled) seconds.
		/// </summary>
		public static IEnumerator RealSeconds(float time)
		{
			// This yields null each step until TimeEx.RealtimeSinceStartup passes the end mark.
			// For example, time 0.5 requested at realtime 10 keeps yielding until realtime reaches
			// 10.5. A zero or negative time ends at the first check without yielding.
			float end = TimeEx.RealtimeSinceStartup + time;
			while (TimeEx.RealtimeSinceStartup < end) yield return null;
		}

		/// <summary>
		/// Returns WaitForGameSecond(seconds) object.
		/// </summary>
		public static IEnumerator GameSeconds(float time = 1f)
		{
			// The enumerator comes from a pool and puts itself back once its time is up, so
			// callers must not hold on to it after it finishes.
			return WaitForGameSecondPooled.Spawn(time);
		}

		/// <summary>
		/// Returns WaitForWWW object.
		/// </summary>
		public static IEnumerator WWW(UnityEngine.WWW www)
		{
			return new WaitForWWW(www);
		}

		/// <summary>
		/// Returns WaitForMessage(filter) object.
		/// </summary>
		public static ChoreSignalMessage<T> Message<T>(object filter = null) where T : MessageBase
		{
			// Kind registers the message type and filter on the new signal; this overload leaves
			// priority to Kind's default.
			var i = (new ChoreSignalMessage<T>());
			i.Kind<T>(filter);
			return i;
		}

		/// <summary>
		/// Returns WaitForMessage(T, filter) object.
		/// </summary>
		public static ChoreSignalMessage<T> Message<T>(object filter, HandlerPriority priority) where T : MessageBase
		{
			var i = (new ChoreSignalMessage<T>());
			i.Kind<T>(filter, priority);
			return i;
		}

		/// <summary>
		/// Returns WaitForMessage(T, filter) object.
		/// </summary>
		public static ChoreSignalMessage<T> Message<T>(object filter, int priority) where T : MessageBase
		{
			var i = (new ChoreSignalMessage<T>());
			i.Kind<T>(filter, priority);
			return i;
		}

		/// <summary>
		/// Returns WaitForMessages((T1, T2)) object.
		/// </summary>
		public static ChoreSignalMessages<T1, T2> Messages<T1, T2>()
			where T1 : MessageBase
			where T2 : MessageBase
		{
			// Each Kind call adds one more message type to the same signal.
			var i = (new ChoreSignalMessages<T1, T2>());
			i.Kind<T1>();
			i.Kind<T2>();
			return i;
		}

		/// <summary>
		/// Returns WaitForMessages((T1, T2, T3)) object.
		/// </summary>
		public static ChoreSignalMessages<T1, T2, T3> Messages<T1, T2, T3>()
			where T1 : MessageBase
			where T2 : MessageBase
			where T3 : MessageBase
		{
			var i = (new ChoreSignalMessages<T1, T2, T3>());
			i.Kind<T1>();
			i.Kind<T2>();
			i.Kind<T3>();
			return i;
		}

		/// <summary>
		/// Returns WaitForMessages object.
		/// </summary>
		public static ChoreSignalMessages Messages()
		{
			return new ChoreSignalMessages();
		}

		/// <summary>
		/// Returns WaitForMessage(MessageReply) object.
		/// </summary>
		public static ChoreSignalReply<T> Reply<T>(T req, object filter = null) where T : RequestBase
		{
			return new ChoreSignalReply<T>(req, filter);
		}

		/// <summary>
		/// Returns WaitForMessage(MessageReply) object.
		/// </summary>
		public static ChoreSignalOnlyReply<T> OnlyReply<T>(T req, HandlerPriority priority = HandlerPriority.Default) where T : RequestBase
		{
			// The enum is cast to int so both OnlyReply overloads reach the same constructor.
			return new ChoreSignalOnlyReply<T>(req, (int)priority);
		}

		/// <summary>
		/// Returns WaitForMessage(MessageReply) object.
		/// </summary>
		public static ChoreSignalOnlyReply<T> OnlyReply<T>(T req, int priority) where T : RequestBase
		{
			return new ChoreSignalOnlyReply<T>(req, priority);
		}

		/// <summary>
		/// Returns WaitForAsyncOperation object.
		/// </summary>
		public static WaitForAsyncOperation Async(UnityEngine.AsyncOperation operation)
		{
			return (new WaitForAsyncOperation(operation));
		}

		/// <summary>
		/// Returns WaitForCoroutine object.
		/// </summary>
		public static ChoreSignalCoroutine Coroutine(Coroutine coroutine)
		{
			// Without GameSystem.CoroutineProcessor this logs an error and returns null instead of
			// a signal, so callers that yield the result must allow for null.
			if (GameSystem.CoroutineProcessor == null)
			{
				Debug.LogError("ChoreSignalCoroutine.ChoreSignalCoroutine(): No Coroutine Processor.");
				return null;
			}

			return (new ChoreSignalCoroutine(coroutine));
		}

		/// <summary>
		/// Returns WaitForChoreFinished object.
		/// </summary>
		public static ChoreSignalChoreFinished Chore(Chore chore)
		{
			return new ChoreSignalChoreFinished(chore);
		}

		/// <summary>
		/// Returns Input<T> object.
		/// </summary>
		public static ChoreSignalData<T> FetchInput<T>()
		{
			return new ChoreSignalData<T>();
		}

		/// <summary>
		/// Returns Output<T> object.
		/// </summary>
		public static ChoreSignalData<T> FetchOutput<T>(T value)
		{
			return new ChoreSignalData<T>(value);
		}

		/// <summary>
		/// Returns Input<ResumeType> object.
		/// </summary>
		public static ChoreSignalData<ResumeType> Resume()
		{
			return new ChoreSignalData<ResumeType>();
		}

		/// <summary>
		/// ResumeType serves only as the type argument of the data signal Resume returns; its
		/// single member is Value.
		/// </summary>
		public enum ResumeType
		{
			Value,
		}


		/// <summary>
		/// Returns WaitForAll object.
		/// </summary>
		public static WaitForAll<T> All<T>(List<T> signals) where T : ChoreSignal
		{
			// The list is passed on, and WaitForAll keeps that same list, so later changes to it
			// change what is waited on; the params overload copies into a new list.
			return (new WaitForAll<T>(signals));
		}
		public static WaitForAll<ChoreSignal> All(params ChoreSignal[] signals)
		{
			return (new WaitForAll<ChoreSignal>(signals));
		}

		/// <summary>
		/// Returns WaitForAny object.
		/// </summary>
		public static WaitForAny<T> Any<T>(List<T> signals) where T : ChoreSignal
		{
			return (new WaitForAny<T>(signals));
		}
		public static WaitForAny<ChoreSignal> Any(params ChoreSignal[] signals)
		{
			return (new WaitForAny<ChoreSignal>(signals));
		}

		/// <summary>
		/// Returns WaitForAsyncCallback object.
		/// </summary>
		public static ChoreSignalAsyncCallback AsyncCallback()
		{
			return new ChoreSignalAsyncCallback();
		}

		/// <summary>
		/// Returns WaitForEvent object.
		/// </summary>
		public static ChoreSignalDelegate Delegate(Expression<Func<System.Action>> exp, System.Action run = null)
		{
			// MemberDesignator captures the delegate member named by the expression, and the add
			// and remove actions read it, combine or subtract the handler, and write it back. run
			// is called only after the signal is constructed, so anything it raises happens once
			// the signal exists.
			var md = MemberDesignator.Create(exp);
			var s = new ChoreSignalDelegate((System.Action h) =>
			{
				md.Set(md.Get() + h);
			},
			(System.Action h) =>
			{
				md.Set(md.Get() - h);
			});
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1> Delegate<T1>(Expression<Func<System.Action<T1>>> exp, System.Action run = null)
		{
			var md = MemberDesignator.Create(exp);
			var s = new ChoreSignalDelegate<T1>((System.Action<T1> h) =>
			{
				md.Set(md.Get() + h);
			},
			(System.Action<T1> h) =>
			{
				md.Set(md.Get() - h);
			});
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1, T2> Delegate<T1, T2>(Expression<Func<System.Action<T1, T2>>> exp, System.Action run = null)
		{
			var md = MemberDesignator.Create(exp);
			var s = new ChoreSignalDelegate<T1, T2>((System.Action<T1, T2> h) =>
			{
				md.Set(md.Get() + h);
			},
			(System.Action<T1, T2> h) =>
			{
				md.Set(md.Get() - h);
			});
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1, T2, T3> Delegate<T1, T2, T3>(Expression<Func<System.Action<T1, T2, T3>>> exp, System.Action run = null)
		{
			var md = MemberDesignator.Create(exp);
			var s = new ChoreSignalDelegate<T1, T2, T3>((System.Action<T1, T2, T3> h) =>
			{
				md.Set(md.Get() + h);
			},
			(System.Action<T1, T2, T3> h) =>
			{
				md.Set(md.Get() - h);
			});
			if (run != null) run();
			return s;
		}
		/// <summary>
		/// Unlike Delegate, Event takes the subscribe and unsubscribe actions directly instead of
		/// reading and writing a member, and it calls run at the same point.
		/// </summary>
		public static ChoreSignalDelegate Event(System.Action<System.Action> adder, System.Action<System.Action> remover, System.Action run = null)
		{
			var s = new ChoreSignalDelegate(adder, remover);
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1> Event<T1>(System.Action<System.Action<T1>> adder, System.Action<System.Action<T1>> remover, System.Action run = null)
		{
			var s = new ChoreSignalDelegate<T1>(adder, remover);
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1, T2> Event<T1, T2>(System.Action<System.Action<T1, T2>> adder, System.Action<System.Action<T1, T2>> remover, System.Action run = null)
		{
			var s = new ChoreSignalDelegate<T1, T2>(adder, remover);
			if (run != null) run();
			return s;
		}
		public static ChoreSignalDelegate<T1, T2, T3> Event<T1, T2, T3>(System.Action<System.Action<T1, T2, T3>> adder, System.Action<System.Action<T1, T2, T3>> remover, System.Action run = null)
		{
			var s = new ChoreSignalDelegate<T1, T2, T3>(adder, remover);
			if (run != null) run();
			return s;
		}

		/// <summary>
		/// Returns ChoreSignalHTTP object.
		/// </summary>
		public static ChoreSignalHTTP Http(HTTPRequest request)
		{
			return new ChoreSignalHTTP(request);
		}
		public static ChoreSignalTweenCompletion TweenCompletion(Tweener tween)
		{
			return new ChoreSignalTweenCompletion(tween);
		}
	}
}
