/*
 * Holds pending dispatches, requests and replies that several threads can add while one consumer
 * drains them. Each enqueue takes a pooled entry under the lock, fills it and may set an optional
 * event. The consumer must call BeginDequeue, process the returned list, and then call EndDequeue.
 * BeginDequeue swaps the two lists, so producers keep adding to an empty list meanwhile.
 * EndDequeue clears the processed entries and returns them to the pool.
 */
using System.Threading;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class MessageBridgeQueue
	{
		public class Entry
		{
			public MessageBridge.Link Link;

			public object Receiver;
			public MessageCore Message;
			public object Filter;
			public object ReplyAs; 
			public DispatchKind Kind;

			/// <summary>
			/// Dropping the references means pooled entries do not keep messages, receivers or
			/// links alive.
			/// </summary>
			public void Reset()
			{
				Link = null;
				Receiver = null;
				Message = null;
				Filter = null;
				ReplyAs = null;
				Kind = DispatchKind.Dispatch;
			}
		}

		object lockObj = new object();
		List<Entry> pool = new List<Entry>();
		List<Entry> entries = new List<Entry>();
		List<Entry> lastFrameEntries = new List<Entry>();

		AutoResetEvent messageQueued = null;
		bool isEventSignaled = false;

		public int Count { get { lock (lockObj) { return entries.Count; } } }

		public MessageBridgeQueue()
		{ }

		public void EnqueueDispatch(MessageBridge.Link link, object receiver, MessageBase msg, object filter = null)
		{
			lock (lockObj)
			{
				var e = Spawn();
				e.Link = link;
				e.Receiver = receiver;
				e.Message = msg;
				e.Filter = filter;
				e.Kind = DispatchKind.Dispatch;
				entries.Add(e);

				Signal();
			}
		}

		public void EnqueueRequest(MessageBridge.Link link, RequestBase req, object replyAs, object filter = null)
		{
			lock (lockObj)
			{
				var e = Spawn();
				e.Link = link;
				e.Message = req;
				e.Filter = filter;
				e.ReplyAs = replyAs;
				e.Kind = DispatchKind.Request;
				entries.Add(e);

				Signal();
			}
		}

		public void EnqueueReply(MessageBridge.Link link, RequestBase req)
		{
			lock (lockObj)
			{
				var e = Spawn();
				e.Link = link;
				e.Message = req;
				e.Kind = DispatchKind.Reply;
				entries.Add(e);

				Signal();
			}
		}

		/// <summary>
		/// The returned list is read outside the lock. It stays valid only until EndDequeue clears
		/// it.
		/// </summary>
		public List<Entry> BeginDequeue()
		{
			lock (lockObj)
			{
				Util.Swap(ref entries, ref lastFrameEntries);
			}
			return lastFrameEntries;
		}

		public void EndDequeue()
		{
			// Entries are reset before taking the lock, so the lock is held only for the AddRange
			// into the pool.
			if (0 < lastFrameEntries.Count)
			{
				for (int i = 0; i < lastFrameEntries.Count; ++i)
					lastFrameEntries[i].Reset();
			
				lock (lockObj)
				{
					pool.AddRange(lastFrameEntries);
				}

				lastFrameEntries.Clear();
			}
		}

		public void Clear()
		{
			lock (lockObj)
			{
				pool.Clear();
				entries.Clear();
				lastFrameEntries.Clear();
			}
		}

		public void SetQueueEvent(AutoResetEvent evt)
		{
			lock (lockObj)
			{
				messageQueued = evt;
				isEventSignaled = false;
			}
		}

		public void WaitQueueEvent(int millisecondsTimeout = Timeout.Infinite)
		{
			if (messageQueued == null)
				return;

			messageQueued.WaitOne(millisecondsTimeout);
			lock (lockObj) { isEventSignaled = false; }
		}

		/// <summary>
		/// Reuses the last pooled entry when one exists. It is called only while the lock is held.
		/// </summary>
		Entry Spawn()
		{
			return (pool.Count == 0 ? new Entry() : pool.RemoveLast());
		}

		/// <summary>
		/// The flag keeps many enqueues from setting the event more than once per wait.
		/// WaitQueueEvent clears the flag after waking, so the next enqueue sets the event again.
		/// </summary>
		void Signal()
		{
			if (messageQueued == null)
				return;

			if (!isEventSignaled)
			{
				messageQueued.Set();
				isEventSignaled = true;
			}
		}
	}
}
