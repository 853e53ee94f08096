/*
 * Keeps a registry of objects that receive messages and delivers messages to them by id, by object
 * reference or by name. Register wraps an object in a DispatchAgent with a fresh id and indexes it
 * in three dictionaries, reusing a ClassInfo cached per Type. Unregister removes the agent from
 * the dictionaries and disposes it. Each DispatchAgent turns its ClassInfo into handler groups
 * keyed by exact message type, with at most one general handler and one handler per filter value,
 * and Dispatch runs the matching ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Melvezo;

namespace Melvezo {
using ClassInfo = DispatcherRegistry.ClassInfo;
using HandlerInfo = DispatcherRegistry.HandlerInfo;

//----------------------------------------
// DispatchAgency

public class DispatchAgency
{
	public DispatchAgency()
	{
	}

	/// <summary>
	/// Counts registered agents; idToAgent holds every agent, named or not.
	/// </summary>
	public int Count
	{
		get
		{
			return this.idToAgent.Count;
		}
	}

	public void Initialize()
	{
	}

	/// <summary>
	/// Drops all entries without disposing the agents, so agents handed out earlier keep IsValid
	/// true.
	/// </summary>
	public void Cleanup()
	{
		this.nameToAgent.Clear();
		this.rawToAgent.Clear();
		this.idToAgent.Clear();
		this.classInfoes.Clear();
	}

	/// <summary>
	/// Returns null and logs when a non-empty name is already taken or the object is already
	/// registered. A null or empty name registers the object with no name entry.
	/// </summary>
	public IDispatchAgent Register(object obj, string name = null)
	{
		// 이름 등록.
		if ( !name.IsNullOrEmpty() && this.Find(name) != null )
		{
			Debug.LogError($"DispatchAgency.Register(): Name already registered: {name}");
			return null;
		}

		// 중복 등록된 객체 걸러내기.
		if ( this.Find(obj) != null )
		{
			Debug.LogError($"DispatchAgency.Register(): Already registered object: {obj.GetType()}");
			return null;
		}

		// 요원 생성.
		var classInfo = this.GetClassInfo(obj.GetType());
		var id        = this.keyGen.Generate();
		var agent     = new DispatchAgent(obj, id, name, classInfo);

		// 목록에 추가.
		this.idToAgent.Add(id, agent);
		this.rawToAgent.Add(obj, agent);
		if ( !name.IsNullOrEmpty() )
			this.nameToAgent.Add(name, agent);

		return agent;
	}

	public bool Unregister(IDispatchAgent agent)
	{
		// 객체 유효성 조사.
		if ( !agent.IsValid )
		{
			Debug.LogError("DispatchAgency.Unregister(): Invalid agent.");
			return false;
		}

		// 형변환.
		var a = agent as DispatchAgent;
		if ( a == null )
		{
			Debug.LogError($"DispatchAgency.Unregister(): Unknown agent type: {agent.GetType()}");
			return false;
		}

		// 제거.
		var succ = true;
		if ( !a.Name.IsNullOrEmpty() )
			succ &= this.nameToAgent.Remove(a.Name);
		// The & in &= does not short-circuit, so each removal is still tried after an earlier one
		// fails.
		succ &= this.idToAgent.Remove(a.Id);
		succ &= this.rawToAgent.Remove(a.Raw);

		// 제거 순서가 거꾸로 되지 않도록 주의!

		if ( !succ )
		{
			// When any removal fails, the agent is not disposed and stays valid.
			Debug.LogError($"DispatchAgency.Unregister(): Not registered: {agent.Raw.GetType()}");
			return false;
		}

		// 뒷정리
		a.Dispose();
		return true;
	}

	public IDispatchAgent Find(IdKey id)
	{
		return this.idToAgent.GetOrDefault(id);
	}

	public IDispatchAgent Find(object raw)
	{
		return this.rawToAgent.GetOrDefault(raw);
	}

	public IDispatchAgent Find(string name)
	{
		return this.nameToAgent.GetOrDefault(name);
	}

	//-------------------------------
	// 파견 명령문들.

	// 아이디로 지명 파견.
	public bool DispatchTo(IdKey id, MessageBase msg, object filter)
	{
		var agent = this.Find(id);
		if ( agent == null )
			return false;
		return agent.Dispatch(msg, filter);
	}

	// 객체 참조로 지명 파견.
	public bool DispatchTo(object raw, MessageBase msg, object filter)
	{
		var agent = this.Find(raw);
		if ( agent == null )
			return false;
		return agent.Dispatch(msg, filter);
	}

	// 이름으로 지명 파견.
	public bool DispatchTo(string name, MessageBase msg, object filter)
	{
		var agent = this.Find(name);
		if ( agent == null )
			return false;
		return agent.Dispatch(msg, filter);
	}

	//-------------------------------
	// 클래스.

	ClassInfo GetClassInfo(Type t)
	{
		// Caches ClassInfo per Type, so DispatcherRegistry.GetClassInfo runs once per type until
		// Cleanup.
		var classInfo = this.classInfoes.GetOrDefault(t);
		if ( classInfo == null )
		{
			classInfo = DispatcherRegistry.GetClassInfo(t);
			this.classInfoes.Add(t, classInfo);
		}
		return classInfo;
	}

	//-------------------------------
	// 변수들

	private Dictionary<IdKey, DispatchAgent> idToAgent = new Dictionary<IdKey, DispatchAgent>();
	private Dictionary<object, DispatchAgent> rawToAgent = new Dictionary<object, DispatchAgent>();
	private Dictionary<string, DispatchAgent> nameToAgent = new Dictionary<string, DispatchAgent>();
	private IdKeyGenerator keyGen = new IdKeyGenerator(0);
	private Dictionary<Type, ClassInfo> classInfoes = new Dictionary<Type, ClassInfo>();
}

//----------------------------------------
// DispatchAgent

public class DispatchAgent : IDispatchAgent
{
	/// <summary>
	/// Handlers for one exact message type: GeneralHandler runs whatever the filter, and
	/// FilteredHandler maps a filter value to its own handler.
	/// </summary>
	private class HandlerGroup
	{
		public Type MessageType;
		public IArgCastedAction GeneralHandler;
		public Dictionary<object, IArgCastedAction> FilteredHandler = new Dictionary<object, IArgCastedAction>();
	}

	public DispatchAgent(object obj, IdKey id, string name, ClassInfo classInfo)
	{
		this.Raw = obj;
		this.Id = id;
		this.Name = name;
		this.IsValid = true;
		// Parse must come after Raw is set, since it builds each handler around this.Raw.
		this.Parse(classInfo);
	}

	public bool IsValid { get; private set; }
	public object Raw { get; private set; }
	public IdKey Id { get; private set; }
	public string Name  { get; private set; }

	//-------------------------------
	// 파견수 처리.

	// 처리 가능하면 true 아니면 false.
	public bool IsHandleable(MessageCore msg, object filter)
	{
		// 그룹에서 탐색.
		var messageType = msg.GetType();
		// Lookup uses the exact runtime type, so a message whose type only derives from a handled
		// type finds no group.
		var group = this.groups.GetOrDefault(messageType);
		if ( group == null )
			return false;
		if ( group.GeneralHandler != null )
			return true;
		return group.FilteredHandler.GetOrDefault(filter) != null;
	}

	// 메시지 파견.
	// 처리한 핸들러가 있으면 true 아니면 false.
	public bool Dispatch(MessageBase msg, object filter)
	{
		// The filter is stored on the message before the lookup, so it is set even when nothing
		// handles the message.
		msg.Filter = filter;

		// 그룹에서 탐색.
		var messageType = msg.GetType();
		var group = this.groups.GetOrDefault(messageType);
		if ( group == null )
			return false;

		var handled = false;

		// 필터된 핸들러 처리.
		if ( filter != null )
		{
			// The filtered handler runs before the general one. With filter "A" and both kinds
			// registered, two handlers run and the result is true.
			var filteredHandler = group.FilteredHandler.GetOrDefault(filter);
			if ( filteredHandler != null )
			{
				filteredHandler.Invoke(msg);
				handled = true;
			}
		}

		// 일반 핸들러 처리.
		if ( group.GeneralHandler != null )
		{
			group.GeneralHandler.Invoke(msg);
			handled = true;
		}

		return handled;
	}

	public void Dispose()
	{
		this.Raw = null;
		// An invalid id and IsValid false make a later Unregister of this agent fail at its first
		// check.
		this.Id = IdKey.Invalid;
		this.Name = null;
		this.IsValid = false;
	}

	//-------------------------------
	// 내부 구현부.

	void Parse(DispatcherRegistry.ClassInfo classInfo)
	{
		// For the same message type and filter, later duplicates are logged and skipped, so the
		// first one in Handlers wins.
		foreach ( var info in classInfo.Handlers )
		{
			// 디스패치 핸들러만 받아들인다.
			if ( info.Attribute.Desc.Kind != DispatchKind.Dispatch )
				continue;

			// 코루틴, 반복자, 준비요청이면 제외.
			if ( info.MethodInfo.ReturnType == typeof(IEnumerator) )
				continue;
			if ( info.MethodInfo.ReturnType == typeof(bool) )
				continue;
			// Thread-scheme handlers are left out as well, so every handler kept here is invoked
			// directly by Dispatch.
			if ( info.Attribute.Desc.Scheme == ChoreScheme.Thread )
				continue;

			// 같은 메시지 타입의 그룹을 찾거나 새로 생성.
			var group = this.groups.GetOrDefault(info.MessageType);
			if ( group == null )
			{
				group = new HandlerGroup();
				group.MessageType = info.MessageType;
				this.groups.Add(group.MessageType, group);
			}

			// 필터가 this, override이면 일반 핸들러로 취급한다.
			object filter = info.Attribute.Filter;
			// This and Override filters become null here, so such handlers share the general slot
			// with unfiltered ones and count as its duplicates.
			if ( info.Attribute.HasOverrideFilter || info.Attribute.HasThisFilter )
				filter = null;

			// 핸들러 만들기.
			var action = ArgCastedActionCreator.Create(info.MessageType);
			var handler = DispatcherRegistry.CreateHandler(this.Raw, info.MethodInfo, info.MessageType);
			action.Setup(handler);

			// 필터 지정에 따른 처리.
			if ( filter == null )
			{
				// 이미 있는 핸들러가 있으면 중복돤 것으로 간주.
				if ( group.GeneralHandler != null )
				{
					Debug.LogError($"DispatchAgent.Parse(): Handler duplicated: {MethodInfoExtMethod.DumpString(info.MethodInfo)}");
					continue;
				}
				group.GeneralHandler = action;
			}
			else
			{
				// 이미 있는 핸들러가 있으면 중복돤 것으로 간주.
				if ( !group.FilteredHandler.TryAdd(filter, action) )
				{
					Debug.LogError($"DispatchAgent.Parse(): Handler duplicated: {MethodInfoExtMethod.DumpString(info.MethodInfo)}");
					continue;
				}
			}
		}
	}

	private Dictionary<Type, HandlerGroup> groups = new Dictionary<Type, HandlerGroup>();
}

} // namespace Melvezo
