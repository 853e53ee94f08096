/*
 * Holds dispatches, requests and replies until a target time, then hands them to a Dispatcher.
 * Each Enqueue overload rents a DispatchArguments record from GameSystem.Pool, fills it and queues
 * it under its target time. The float overloads first turn the delay into that DateTime with
 * TimeEx.TimeAfterDelay. DispatchAll hands every due record from the front of the queue to the
 * dispatcher, then resets it and returns it to the pool. Cancel removes queued records that carry
 * a given message.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Melvezo {

public class DelayedMessageQueue
{
	/// <summary>
	/// Pooled record of one delayed call. Kind decides which fields DispatchAll reads, and
	/// TargetTime is also the queue key.
	/// </summary>
	private class DispatchArguments
	{
		public DateTime TargetTime;
		public object Receiver;
		public MessageCore Message;
		public object Filter;
		public Delegate ReplyHandler;
		public object ReplyAs;
		public DispatchKind Kind;

		/// <summary>
		/// Clears the references before the record goes back to the pool, so pooled records don't
		/// keep receivers, messages or handlers reachable. TargetTime is left as is because every
		/// enqueue overwrites it.
		/// </summary>
		public void Reset()
		{
			this.Receiver = null;
			this.Message = null;
			this.Filter = null;
			this.ReplyHandler = null;
			this.ReplyAs = null;
			this.Kind = DispatchKind.Dispatch;
		}
	}

	public DelayedMessageQueue()
	{
		// Built once and reads the matchTarget field, so Cancel reuses one delegate instead of
		// making a closure on each call.
		this.matchPredicate = item => item.Value.Message == this.matchTarget;
	}

	public void EnqueueDispatch(float delay, object receiver, MessageBase msg, object filter = null)
	{
		this.EnqueueDispatch(TimeEx.TimeAfterDelay(delay), receiver, msg, filter);
	}

	public void EnqueueDispatch(DateTime targetTime, object receiver, MessageBase msg, object filter = null)
	{
		var args = GameSystem.Pool.Spawn<DispatchArguments>();
		args.TargetTime = targetTime;
		args.Receiver = receiver;
		args.Message = msg;
		args.Filter = filter;
		args.Kind = DispatchKind.Dispatch;
		this.queue.Enqueue(args.TargetTime, args);
	}

	public void EnqueueRequestWithHandler(float delay, object receiver, RequestBase req, Delegate replyHandler, object filter = null)
	{
		this.EnqueueRequestWithHandler(TimeEx.TimeAfterDelay(delay), receiver, req, replyHandler, filter);
	}

	public void EnqueueRequestWithHandler(DateTime targetTime, object receiver, RequestBase req, Delegate replyHandler, object filter = null)
	{
		var args = GameSystem.Pool.Spawn<DispatchArguments>();
		args.TargetTime = targetTime;
		args.Receiver = receiver;
		args.Message = req;
		args.Filter = filter;
		args.ReplyHandler = replyHandler;
		args.Kind = DispatchKind.Request;
		this.queue.Enqueue(args.TargetTime, args);
	}

	public void EnqueueRequest(float delay, object receiver, RequestBase req, object replyAs, object filter = null)
	{
		this.EnqueueRequest(TimeEx.TimeAfterDelay(delay), receiver, req, replyAs, filter);
	}

	public void EnqueueRequest(DateTime targetTime, object receiver, RequestBase req, object replyAs, object filter = null)
	{
		var args = GameSystem.Pool.Spawn<DispatchArguments>();
		args.TargetTime = targetTime;
		args.Receiver = receiver;
		args.Message = req;
		args.Filter = filter;
		args.ReplyAs = replyAs;
		args.Kind = DispatchKind.Request;
		this.queue.Enqueue(args.TargetTime, args);
	}

	public void EnqueueReply(float delay, RequestBase req)
	{
		this.EnqueueReply(TimeEx.TimeAfterDelay(delay), req);
	}

	public void EnqueueReply(DateTime targetTime, RequestBase req)
	{
		// A reply needs only the request, since DispatchAll passes nothing else to
		// Dispatcher.Reply.
		var args = GameSystem.Pool.Spawn<DispatchArguments>();
		args.TargetTime = targetTime;
		args.Message = req;
		args.Kind = DispatchKind.Reply;
		this.queue.Enqueue(args.TargetTime, args);
	}

	public void Cancel(MessageCore msg)
	{
		this.matchTarget = msg;
		// The loop repeats until Remove reports false, so every entry whose message is == to msg
		// goes, however many times it was queued. matchTarget is cleared afterwards so the field
		// holds no cancelled message.
		while ( this.queue.Remove(this.matchPredicate) )
		{
		}
		this.matchTarget = null;
	}

	public void DispatchAll(Dispatcher dispatcher)
	{
		// Read once, so entries that fall due while handlers run wait for the next call.
		var now = DateTime.Now;
		while ( 0 < this.queue.Count )
		{
			var args = this.queue.PeekValue();
			// The loop stops at the first entry not yet due, which relies on PeekValue giving the
			// earliest target time.
			if ( args.TargetTime <= now )
			{
				switch ( args.Kind )
				{
				case DispatchKind.Request:
					// A request queued with a handler delegate goes through RequestWithHandler;
					// otherwise it is sent with its ReplyAs value.
					if ( args.ReplyHandler != null )
						dispatcher.RequestWithHandler(args.Message as RequestBase, args.ReplyHandler, args.Filter);
					else
						dispatcher.Request(args.Message as RequestBase, args.ReplyAs, args.Filter);
					break;
				case DispatchKind.Reply:
					dispatcher.Reply(args.Message as RequestBase);
					break;
				case DispatchKind.Dispatch:
					dispatcher.Dispatch(args.Receiver, args.Message as MessageBase, args.Filter);
					break;
				}
				// Dequeued only after the dispatcher call returns, then reset and despawned, so
				// args must not be touched past this point.
				this.queue.Dequeue();
				args.Reset();
				GameSystem.Pool.Despawn(args);
			}
			else
			{
				break;
			}
		}
	}

	public void Clear()
	{
		this.queue.Clear();
	}

	private readonly Predicate<KeyValuePair<DateTime, DispatchArguments>> matchPredicate;
	private MessageCore matchTarget;

	private PriorityQueue<DateTime, DispatchArguments> queue = new PriorityQueue<DateTime, DispatchArguments>();
}

} // namespace Melvezo
