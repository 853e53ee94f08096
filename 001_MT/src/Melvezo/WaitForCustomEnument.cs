/*
 * Hand-written IEnumerator waits for chores, where MoveNext returns true while still waiting and
 * false once done; Current is always null and Reset does nothing. Time waits compare against
 * Time.time, WWW and AsyncOperation waits poll isDone, and message waits register handlers with
 * the dispatcher from Cord.GetCurrentDispatcher and end when a handler stores a message.
 * WaitForAll and WaitForAny end by checking IsTriggered across a list of ChoreSignal objects.
 */
using UnityEngine;
using System.Collections;
using Melvezo;

namespace Melvezo
{
	public class WaitForEnumerator : IEnumerator
	{
		/// <summary>
		/// Subclasses set this when their condition is met; the base MoveNext keeps waiting until
		/// then.
		/// </summary>
		protected bool Finished = false;

		public virtual bool MoveNext()
		{
			return (!Finished);
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}
	};

	public class WaitForGameSecond : IEnumerator
	{
		private float expireTime;
		public WaitForGameSecond (float delay)
		{
			// The deadline is fixed at construction. For example, created at Time.time 3 with
			// delay 2, it waits while Time.time is below 5.
			expireTime = Time.time + delay;
		}

		public bool MoveNext()
		{
			return (Time.time < expireTime);
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}
	};

	public class WaitForGameSecondPooled : IEnumerator
	{
		public float ExpireTime;
		public WaitForGameSecondPooled()
		{
		}

		public bool MoveNext()
		{
			// The local holds true while time remains; once Time.time reaches ExpireTime the
			// object returns itself to the pool and MoveNext reports false.
			bool finished = (Time.time < ExpireTime);
			if (!finished)
			{
				pool.Despawn(this);
			}

			return finished;
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}

		/// <summary>
		/// One static pool is shared by every WaitForGameSecondPooled, so a despawned instance can
		/// be handed to the next Spawn caller.
		/// </summary>
		static Pool<WaitForGameSecondPooled> pool = new Pool<WaitForGameSecondPooled>();
		/** @brief Spawn a object from pool
		@return Spawned object
		*/
		public static WaitForGameSecondPooled Spawn(float delay)
		{
			WaitForGameSecondPooled obj = pool.Spawn();
			// ExpireTime is reset on every spawn because a pooled object still carries the
			// deadline of its previous use.
			obj.ExpireTime = Time.time + delay;
			return obj;
		}
	};

	public class WaitForWWW : IEnumerator
	{
		private WWW www;
		public WaitForWWW (WWW www_)
		{
			this.www = www_;
		}

		public bool MoveNext()
		{
			return (!www.isDone);
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}
	};

	public class WaitForMessage<T> : WaitForEnumerator
	{
		public T Msg;

		public WaitForMessage()
			: this(null, HandlerPriority.Default)
		{
		}
		public WaitForMessage(object filter)
			: this(filter, HandlerPriority.Default)
		{
		}
		public WaitForMessage(object filter, HandlerPriority priority)
			: this(filter, (int)priority)
		{
		}

		public WaitForMessage(object filter, int priority)
		{
			// The handler is registered with the dispatcher current at construction, so the wait
			// must be created where that dispatcher should deliver.
			var dispatcher = Cord.GetCurrentDispatcher();
			dispatcher.Register(typeof(T), (System.Action<T>)Handler, filter,
				HandlerDesc.From(priority, ChoreScheme.MultipleManaged, DispatchKind.Dispatch, true));
		}

		void Handler(T msg)
		{
			Msg = msg;
			Finished = true;
		}
	};

	public class WaitForMessages<T1, T2> : WaitForEnumerator
	{
		public T1 Msg1;
		public T2 Msg2;
		object filter1;
		object filter2;
		Dispatcher dispatcher;

		public WaitForMessages()
			: this(null, null)
		{
		}
		public WaitForMessages(object filter1_, object filter2_)
		{
			filter1 = filter1_;
			filter2 = filter2_;

			// Both handlers are registered up front. Whichever message arrives first is stored,
			// ends the wait and unregisters the other handler, so normally only one of Msg1 and
			// Msg2 is set.
			dispatcher = Cord.GetCurrentDispatcher();
			dispatcher.RegisterHandler<T1>(Handler1, filter1, HandlerPriority.Default, DispatchKind.Dispatch, true);
			dispatcher.RegisterHandler<T2>(Handler2, filter2, HandlerPriority.Default, DispatchKind.Dispatch, true);
		}

		void Handler1(T1 msg)
		{
			Msg1 = msg;
			Finished = true;
			dispatcher.UnregisterHandler<T2>(Handler2, filter2, HandlerPriority.Default, DispatchKind.Dispatch);
		}
		void Handler2(T2 msg)
		{
			Msg2 = msg;
			Finished = true;
			dispatcher.UnregisterHandler<T1>(Handler1, filter1, HandlerPriority.Default, DispatchKind.Dispatch);
		}
	};

	public class WaitForMessages<T1, T2, T3> : WaitForEnumerator
	{
		public T1 Msg1;
		public T2 Msg2;
		public T3 Msg3;
		object filter1;
		object filter2;
		object filter3;
		Dispatcher dispatcher;

		public WaitForMessages()
			: this(null, null, null)
		{
		}
		public WaitForMessages(object filter1_, object filter2_, object filter3_)
		{
			filter1 = filter1_;
			filter2 = filter2_;
			filter3 = filter3_;

			// As in the two-type version, the first message to arrive ends the wait and its
			// handler unregisters the other two.
			dispatcher = Cord.GetCurrentDispatcher();
			dispatcher.RegisterHandler<T1>(Handler1, filter1, HandlerPriority.Default, DispatchKind.Dispatch, true);
			dispatcher.RegisterHandler<T2>(Handler2, filter2, HandlerPriority.Default, DispatchKind.Dispatch, true);
			dispatcher.RegisterHandler<T3>(Handler3, filter3, HandlerPriority.Default, DispatchKind.Dispatch, true);
		}

		void Handler1(T1 msg)
		{
			Msg1 = msg;
			Finished = true;
			dispatcher.UnregisterHandler<T2>(Handler2, filter2, HandlerPriority.Default, DispatchKind.Dispatch);
			dispatcher.UnregisterHandler<T3>(Handler3, filter3, HandlerPriority.Default, DispatchKind.Dispatch);
		}
		void Handler2(T2 msg)
		{
			Msg2 = msg;
			Finished = true;
			dispatcher.UnregisterHandler<T1>(Handler1, filter1, HandlerPriority.Default, DispatchKind.Dispatch);
			dispatcher.UnregisterHandler<T3>(Handler3, filter3, HandlerPriority.Default, DispatchKind.Dispatch);
		}
		void Handler3(T3 msg)
		{
			Msg3 = msg;
			Finished = true;
			dispatcher.UnregisterHandler<T1>(Handler1, filter1, HandlerPriority.Default, DispatchKind.Dispatch);
			dispatcher.UnregisterHandler<T2>(Handler2, filter2, HandlerPriority.Default, DispatchKind.Dispatch);
		}
	};

	public class WaitForMessages : IEnumerator
	{
		/// <summary>
		/// Message holds the first message received; IsExpired tells a timeout apart from an
		/// arrival, since both end the wait.
		/// </summary>
		public MessageCore Message;
		bool finished = false;
		public bool IsExpired
		{
			get;
			private set;
		}

		struct Entry
		{
			public System.Type Type;
			public object Filter;
			public HandlerDesc Desc;
		};
		/// <summary>
		/// Each Kind call records its type, filter and descriptor so UnregisterAll can remove the
		/// registration with the same values.
		/// </summary>
		System.Collections.Generic.List<Entry> entries = new System.Collections.Generic.List<Entry>();

		float expireTime;

		public WaitForMessages()
		{
		}

		public void Kind<T>(object filter = null, HandlerPriority priority = HandlerPriority.Default)
		{
			Kind<T>(filter, (int)priority);
		}

		public void Kind<T>(object filter, int priority)
		{
			Entry entry = new Entry();
			entry.Type = typeof(T);
			entry.Filter = filter;
			entry.Desc = HandlerDesc.From(priority, ChoreScheme.MultipleManaged, DispatchKind.Dispatch, true);
			entries.Add(entry);

			var dispatcher = Cord.GetCurrentDispatcher();
			dispatcher.Register(entry.Type, (System.Action<MessageCore>)Handler, filter, entry.Desc);
		}

		public void Expire(float period)
		{
			// A period of 0 turns the timeout off. For example, TimeEx.Time 10 with period 3 makes
			// MoveNext end the wait once TimeEx.Time reaches 13.
			expireTime = TimeEx.Time + period;
			if (period == 0)
			{
				expireTime = 0;
			}
		}

		public bool MoveNext()
		{
			// The timeout applies only when expireTime is positive; on expiry every recorded
			// registration is removed.
			if (expireTime > 0 && TimeEx.Time >= expireTime)
			{
				finished = true;
				IsExpired = true;
				UnregisterAll(null);
			}
			return (!finished);
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}

		void Handler(MessageCore msg)
		{
			Message = msg;
			finished = true;
			// Every entry whose type equals the arrived message's runtime type is skipped,
			// including same-type entries with other filters, and the list is cleared either way.
			UnregisterAll(msg.GetType());
		}
		void UnregisterAll(System.Type exceptType)
		{
			// The dispatcher is looked up again here, not stored from Kind.
			var dispatcher = Cord.GetCurrentDispatcher();
			for (int i = 0; i < entries.Count; ++i)
			{
				Entry entry = entries[i];
				if (entry.Type == exceptType)
				{
					continue;
				}

				dispatcher.Unregister(entry.Type, (System.Action<MessageCore>)Handler, entry.Filter, entry.Desc);
			}

			entries.Clear();
		}
	};

	public class WaitForAsyncOperation : IEnumerator
	{
		private UnityEngine.AsyncOperation operation;
		public WaitForAsyncOperation (UnityEngine.AsyncOperation operation_)
		{
			this.operation = operation_;
		}

		public bool MoveNext()
		{
			return (!operation.isDone);
		}

		public void Reset()
		{
		}

		public object Current
		{
			get { return null; }
		}
	};

	public class WaitForAll<TSignal> : WaitForEnumerator where TSignal : ChoreSignal
	{
		public System.Collections.Generic.List<TSignal> Signals;

		public WaitForAll(System.Collections.Generic.List<TSignal> signals)
		{
			// This overload keeps the caller's list by reference; the params overload below copies
			// the arguments into a new list.
			Signals = signals;
		}
		public WaitForAll(params TSignal[] signals)
		{
			Signals = new System.Collections.Generic.List<TSignal>(signals);
		}

		public override bool MoveNext()
		{
			// The wait lasts while any signal is untriggered, so an empty list ends it on the
			// first MoveNext.
			for (int i = 0; i < Signals.Count; ++i)
			{
				if (!Signals[i].IsTriggered)
				{
					return true;
				}
			}
			return false;
		}
	};

	public class WaitForAny<TSignal> : WaitForEnumerator where TSignal : ChoreSignal
	{
		public System.Collections.Generic.List<TSignal> Signals;
		public TSignal TriggeredSignal;

		public WaitForAny(System.Collections.Generic.List<TSignal> signals)
		{
			Signals = signals;
		}
		public WaitForAny(params TSignal[] signals)
		{
			Signals = new System.Collections.Generic.List<TSignal>(signals);
		}

		public override bool MoveNext()
		{
			// Signals are checked in list order and the first triggered one is kept. An empty list
			// never ends the wait.
			for (int i = 0; i < Signals.Count; ++i)
			{
				if (Signals[i].IsTriggered)
				{
					TriggeredSignal = Signals[i];
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The as cast yields null when nothing has triggered yet or when the triggered signal is
		/// of another type.
		/// </summary>
		public T GetTriggered<T>() where T : ChoreSignal
		{
			return TriggeredSignal as T;
		}
		public ChoreSignalReply<T> GetTriggeredReply<T>() where T : RequestBase
		{
			return TriggeredSignal as ChoreSignalReply<T>;
		}
	};
}
