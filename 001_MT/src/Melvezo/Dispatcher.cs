/*
 * Routes messages to handlers grouped by exact message type. The first registration of a type
 * builds a HandlerGroup for it by reflection, and every group shares one HandlerPool. Dispatch,
 * Query, Request and Reply each set the message's Filter and kind flag, and clear its handled flag
 * or result, before the group runs it. Each returns whether some handler marked it handled. A
 * request sent with a reply handler registers that handler as a Reply-kind, once-flagged handler
 * filtered on the request object itself, which is the filter Reply falls back to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	/// 메시지 파견자. 메시지 타입마다 HandlerGroup을 두고, 파견된 메시지를 그 타입의 핸들러들에게
	/// 우선순위 순으로 전달한다. filter가 있으면 그 filter로 등록한 핸들러와 filter 없는 핸들러가 받는다.
	public class Dispatcher
	{
		/// <summary>
		/// Handed to every group through Setup in GetGroup, so all groups draw from this one pool.
		/// </summary>
		HandlerPool pool = new HandlerPool();
		/// <summary>
		/// Keyed by the concrete message type; Handle looks up only msg.GetType() here, not its
		/// base types.
		/// </summary>
		Dictionary<Type, IHandlerGroup> groups = new Dictionary<Type, IHandlerGroup>();

		public Dispatcher()
		{
		}

		public void Initialize()
		{
			// Drops every group and so every registration; the pool itself is kept.
			groups.Clear();
		}

		public void Cleanup()
		{
			groups.Clear();
		}

		//-------------------------------
		// 등록.

		/// obj의 [Handler] 메소드들을 등록한다.
		/// dispatchFlag가 true면 로컬 핸들러([Handler("./...")], Local = true)만, false면 나머지만 등록한다.
		public void RegisterMethods(object obj, object overrideFilter = null, bool dispatchFlag = false)
		{
			var classInfo = DispatcherRegistry.GetClassInfo(obj.GetType());
			foreach (var info in classInfo.Handlers)
			{
				// Each method is registered in exactly one of the two passes: local ones when
				// dispatchFlag is true, the others when it is false.
				if (info.Attribute.Local != dispatchFlag)
					continue;
				var dg = DispatcherRegistry.CreateHandler(obj, info.MethodInfo, info.MessageType);
				// The filter and desc come from the attribute the same way in UnregisterMethods,
				// so both calls describe the same registration.
				Register(info.MessageType, dg, DecideFilter(obj, info.Attribute, overrideFilter), info.Attribute.Desc);
			}
		}

		public void UnregisterMethods(object obj, object overrideFilter = null, bool dispatchFlag = false)
		{
			var classInfo = DispatcherRegistry.GetClassInfo(obj.GetType());
			foreach (var info in classInfo.Handlers)
			{
				if (info.Attribute.Local != dispatchFlag)
					continue;
				// A new delegate on the same target and method is built here rather than the
				// registered one; the group receives it wrapped in DelegateInfo.
				var dg = DispatcherRegistry.CreateHandler(obj, info.MethodInfo, info.MessageType);
				Unregister(info.MessageType, dg, DecideFilter(obj, info.Attribute, overrideFilter), info.Attribute.Desc);
			}
		}

		public bool Register(Type type, Delegate dg, object owner = null, HandlerPriority priority = HandlerPriority.Default,
			ChoreScheme scheme = ChoreScheme.MultipleManaged, DispatchKind kind = DispatchKind.Dispatch)
		{
			return Register(type, dg, owner, HandlerDesc.From(priority, scheme, kind));
		}

		public bool Register(Type type, Delegate dg, object filter, HandlerDesc desc)
		{
			// create is true, so the first registration of a type builds its group; a type that is
			// not a message gives null and false.
			var group = GetGroup(type, true);
			return group != null && group.Register(dg, filter, desc);
		}

		public bool Unregister(Type type, Delegate dg, object owner = null, HandlerPriority priority = HandlerPriority.Default,
			ChoreScheme scheme = ChoreScheme.MultipleManaged, DispatchKind kind = DispatchKind.Dispatch)
		{
			return Unregister(type, dg, owner, HandlerDesc.From(priority, scheme, kind));
		}

		public bool Unregister(Type type, Delegate dg, object filter, HandlerDesc desc)
		{
			// create is false: unregistering a type never registered returns false and builds
			// nothing.
			var group = GetGroup(type, false);
			return group != null && group.Unregister(new DelegateInfo(dg), filter, desc);
		}

		public bool RegisterHandler<T>(Action<T> handler, object filter = null, HandlerPriority priority = HandlerPriority.Default,
			DispatchKind kind = DispatchKind.Dispatch, bool once = false)
		{
			// Only this path and RequestWithHandler pass the once flag.
			return Register(typeof(T), handler, filter, HandlerDesc.From(priority, ChoreScheme.MultipleManaged, kind, once));
		}

		public bool UnregisterHandler<T>(Action<T> handler, object filter = null, HandlerPriority priority = HandlerPriority.Default,
			DispatchKind kind = DispatchKind.Dispatch)
		{
			return Unregister(typeof(T), handler, filter, HandlerDesc.From(priority, ChoreScheme.MultipleManaged, kind));
		}

		public bool IsRegistered(Type type, Delegate dg, object filter, HandlerDesc desc)
		{
			var group = GetGroup(type, false);
			return group != null && group.IsRegistered(dg, filter, desc);
		}

		//-------------------------------
		// 파견. 처리한 핸들러가 있으면 true.

		/// receiver가 있으면 그 객체의 핸들러에게만 보낸다.
		public bool Dispatch(object receiver, MessageBase msg, object filter = null)
		{
			if (msg == null)
			{
				Debug.LogError("Dispatcher.Dispatch(): Message is null");
				return false;
			}
			// Filter is always overwritten, so a null filter clears one left from an earlier
			// dispatch of the same object.
			msg.Filter = filter;
			msg.FlagKind = DispatchKind.Dispatch;
			// Cleared so the return value reflects only this dispatch.
			msg.FlagHandled = false;
			return Handle(receiver, msg);
		}

		public bool Query(object receiver, QueryBase query, object filter = null)
		{
			if (query == null)
			{
				Debug.LogError("Dispatcher.Query(): Query is null");
				return false;
			}
			query.Filter = filter;
			// A query is sent with the plain Dispatch kind, the same as a message.
			query.FlagKind = DispatchKind.Dispatch;
			query.FlagHandled = false;
			return Handle(receiver, query);
		}

		/// 요청을 [RequestHandler]들에게 보낸다. 응답은 replyAs(없으면 요청 자신)를 필터로 파견된다.
		/// 처리한 핸들러가 없으면 응답은 오지 않으므로 false를 보고 바로 처리한다.
		public bool Request(RequestBase req, object replyAs, object filter = null)
		{
			return DoRequest(req, replyAs, filter);
		}

		/// 요청을 보내고 응답을 replyHandler로 한 번 받는다.
		public bool Request<T>(T req, Action<T> replyHandler, object filter = null) where T : RequestBase
		{
			return RequestWithHandler(req, replyHandler, filter);
		}

		public bool RequestWithHandler(RequestBase req, Delegate replyHandler, object filter = null)
		{
			// Without a request or reply handler nothing is registered; a null request is then
			// logged by DoRequest and gives false.
			if (req == null || replyHandler == null)
				return DoRequest(req, null, filter);

			var type = req.GetType();
			// Reply kind with once set, filtered on req itself: DoRequest below leaves ReplyAs
			// null, so Reply filters on req and reaches exactly this handler.
			var desc = HandlerDesc.From(HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply, true);
			// If registration fails, for example because the type is not a message, the request is
			// not sent.
			if (!Register(type, replyHandler, req, desc))
				return false;

			if (DoRequest(req, null, filter))
				return true;

			// 아무도 받지 않은 요청의 응답 핸들러는 남기지 않는다.
			Unregister(type, replyHandler, req, desc);
			return false;
		}

		bool DoRequest(RequestBase req, object replyAs, object filter)
		{
			if (req == null)
			{
				Debug.LogError("Dispatcher.Request(): Request is null");
				return false;
			}
			req.Filter = filter;
			req.ReplyAs = replyAs;
			req.FlagKind = DispatchKind.Request;
			// The receiver is always null: a request goes to every matching handler and never to
			// one object.
			req.ResetResult();
			return Handle(null, req);
		}

		/// 응답을 보낸다: [ReplyHandler]들과 ReplyAs(없으면 요청 자신)로 등록한 핸들러들이 받는다.
		public bool Reply(RequestBase req)
		{
			if (req == null)
			{
				Debug.LogError("Dispatcher.Reply(): Request is null");
				return false;
			}
			// 응답 뒤에는 요청 객체를 건드리지 않는다: 다른 Cord로 넘어간 요청일 수 있다.
			req.FlagKind = DispatchKind.Reply;
			// Example: Request(req, owner) replies with filter owner; Request(req, null) replies
			// with filter req.
			req.Filter = req.ReplyAs ?? req;
			return Handle(null, req);
		}

		//-------------------------------
		// 내부 구현부.

		bool Handle(object receiver, MessageCore msg)
		{
			var group = groups.GetOrDefault(msg.GetType());
			if (group == null)
				return false;
			group.Handle(receiver, msg);
			// Handlers set FlagHandled while the group runs, so it is read only after Handle
			// returns.
			return msg.FlagHandled;
		}

		IHandlerGroup GetGroup(Type type, bool create)
		{
			var group = groups.GetOrDefault(type);
			if (group != null || !create)
				return group;

			// Rejected types are not cached, so each later call for them logs again.
			if (type == null || !typeof(MessageCore).IsAssignableFrom(type))
			{
				Debug.LogError("Dispatcher.GetGroup(): Not a message type: " + type);
				return null;
			}

			// Builds the closed group type at runtime, e.g. a message type Foo gives
			// HandlerGroup<Foo>.
			group = Activator.CreateInstance(typeof(HandlerGroup<>).MakeGenericType(type)) as IHandlerGroup;
			group.Setup(pool);
			groups.Add(type, group);
			return group;
		}

		/// <summary>
		/// Order of choice: the object itself, then the override filter (even when that is null),
		/// then the attribute's fixed filter.
		/// </summary>
		static object DecideFilter(object obj, HandlerAttribute attr, object overrideFilter)
		{
			if (attr.HasThisFilter)
				return obj;
			if (attr.HasOverrideFilter)
				return overrideFilter;
			return attr.Filter;
		}
	}
}
