/*
 * Attributes that mark methods as message handlers and record how each one is to be called. Every
 * public constructor of the three classes forwards to the one protected constructor and fills in
 * defaults for what it leaves out: no filter, priority 3000, scheme MultipleManaged and debug off.
 * The class alone sets the kind to Dispatch, Reply or Request. The protected constructor derives
 * the This, Override and local-path flags from the filter and stores kind, priority, scheme and
 * debug in Desc.
 */
using System;
using JetBrains.Annotations;

namespace Melvezo {

//----------------------------------------
// Handler 관련 속성들.

[AttributeUsage(AttributeTargets.Method)]
[MeansImplicitUse(ImplicitUseKindFlags.Access)]
public class HandlerAttribute : Attribute
{
	/// <summary>
	/// Prefix that marks a string filter as local; both the constructor and the Path setter check
	/// it.
	/// </summary>
	public const string LOCAL_PATH_START = "./";

	/// <summary>
	/// Plain [Handler] is a dispatch handler with no filter, so DispatchAgent files it as the
	/// general handler of its message type.
	/// </summary>
	public HandlerAttribute() : this
	(
		null,
		DispatchKind.Dispatch,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	/// <summary>
	/// A filter equal to Filter.This or Filter.Override sets the matching flag, and
	/// DispatchAgent.Parse then treats the handler as unfiltered rather than keyed by that value.
	/// </summary>
	public HandlerAttribute(object filter) : this
	(
		filter,
		DispatchKind.Dispatch,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 열거체.
	public HandlerAttribute(HandlerPriority priority) : this
	(
		null,
		DispatchKind.Dispatch,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 숫자.
	public HandlerAttribute(int priority) : this
	(
		null,
		DispatchKind.Dispatch,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	/// <summary>
	/// Scheme-only form; a Thread scheme keeps the method out of DispatchAgent's handler groups.
	/// </summary>
	public HandlerAttribute(ChoreScheme scheme) : this
	(
		null,
		DispatchKind.Dispatch,
		3000,
		scheme,
		false
	)
	{
	}

	// 우선순위 객체는 2 인자이지만 어떤 인자 쌍으로 등록된 객체인지 다르므로 명시적으로 작성하도록 강제.
	public HandlerAttribute(object filter, HandlerPriority priority) : this
	(
		filter,
		DispatchKind.Dispatch,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	/// <summary>
	/// The priority is stored as given with no range check, so any int, negative ones included, is
	/// accepted.
	/// </summary>
	public HandlerAttribute(object filter, int priority) : this
	(
		filter,
		DispatchKind.Dispatch,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public HandlerAttribute(object filter, ChoreScheme scheme) : this
	(
		filter,
		DispatchKind.Dispatch,
		3000,
		scheme,
		false
	)
	{
	}

	public HandlerAttribute(HandlerPriority priority, ChoreScheme scheme) : this
	(
		null,
		DispatchKind.Dispatch,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public HandlerAttribute(int priority, ChoreScheme scheme) : this
	(
		null,
		DispatchKind.Dispatch,
		priority,
		scheme,
		false
	)
	{
	}

	public HandlerAttribute(object filter, HandlerPriority priority, ChoreScheme scheme) : this
	(
		filter,
		DispatchKind.Dispatch,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public HandlerAttribute(object filter, int priority, ChoreScheme scheme) : this
	(
		filter,
		DispatchKind.Dispatch,
		priority,
		scheme,
		false
	)
	{
	}

	/// <summary>
	/// Only this form exposes debug; every other constructor of this class passes false.
	/// </summary>
	public HandlerAttribute(object filter, int priority, ChoreScheme scheme, bool debug) : this
	(
		filter,
		DispatchKind.Dispatch,
		priority,
		scheme,
		debug
	)
	{
	}

	/// <summary>
	/// Protected, so the public constructors of this class always give kind Dispatch, while derived
	/// classes pass their own kind.
	/// </summary>
	protected HandlerAttribute(object filter, DispatchKind kind, int priority, ChoreScheme scheme, bool debug)
	{
		this.Filter = filter;
		// Equals compares by the filter's own equality rather than by reference, and a null filter
		// sets neither flag.
		this.HasThisFilter     = filter != null && filter.Equals(Melvezo.Filter.This);
		this.HasOverrideFilter = filter != null && filter.Equals(Melvezo.Filter.Override);
		// Only string filters can be local: "./OkButton" sets Local, while "OkButton" or a
		// non-string filter leaves it false.
		if ( this.Filter is string s )
		{
			if ( s.StartsWith(LOCAL_PATH_START) )
				this.Local = true;
		}

		// Desc is filled field by field from the arguments; DispatchAgent.Parse later reads its
		// Kind and Scheme.
		this.Desc.Kind = kind;
		this.Desc.Priority = priority;
		this.Desc.Scheme = scheme;
		this.Desc.Debug = debug;
	}

	/// <summary>
	/// The setter is private, so after construction only Path can replace the filter.
	/// </summary>
	public object Filter
	{
		get;
		private set;
	}

	/// What is 'Local' ?  Use case.
	///
	/// In a programmee's module assembly...
	/// @"SomeClass.cs"
	/// namespace Hello.World
	/// {
	/// public class SomeClass
	/// {
	/// 	[Handler]
	/// 	public void  OnMessage(SomeMessage msg) {}
	///
	/// 	[Handler(filter: Melvezo.Filter.This)]
	/// 	public void  OnMessageLocal(SomeMessage msg) {}
	///
	/// 	[Handler(filter: @"./Alphabet/Number/90")]
	/// 	public void  OnMessageLocal2(SomeMessage msg) {}
	/// }
	/// }
	///
	/// 'HandlerAttribute.Local' is true only for the 'OnMessageLocal2'.

	public bool HasThisFilter;
	/// <summary>
	/// These flags are set only in the constructor, so assigning Path later doesn't change them.
	/// </summary>
	public bool HasOverrideFilter;
	public bool Local;
	public HandlerDesc Desc;

	/// 경로 필터: [Handler(Path = "./OkButton")]는 [Handler("./OkButton")]과 같다.
	public string Path
	{
		// Returns null when the filter is null or not a string.
		get { return this.Filter as string; }
		set
		{
			this.Filter = value;
			// Local is recomputed on every set, so it can go back to false. Named arguments such
			// as Path = "./OkButton" are applied after the constructor and replace the filter it
			// stored.
			this.Local = value != null && value.StartsWith(LOCAL_PATH_START);
		}
	}
}

/// <summary>
/// Has the same constructor overloads as HandlerAttribute but with kind Reply, which
/// DispatchAgent.Parse doesn't put into its groups.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ReplyHandlerAttribute : HandlerAttribute
{
	public ReplyHandlerAttribute() : base(
		null,
		DispatchKind.Reply,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter) : base
	(
		filter,
		DispatchKind.Reply,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 열거체.
	public ReplyHandlerAttribute(HandlerPriority priority) : base
	(
		null,
		DispatchKind.Reply,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 숫자.
	public ReplyHandlerAttribute(int priority) : base
	(
		null,
		DispatchKind.Reply,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public ReplyHandlerAttribute(ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Reply,
		3000,
		scheme,
		false
	)
	{
	}

	// 우선순위 객체는 2 인자이지만 어떤 인자 쌍으로 등록된 객체인지 다르므로 명시적으로 작성하도록 강제.
	public ReplyHandlerAttribute(object filter, HandlerPriority priority) : base
	(
		filter,
		DispatchKind.Reply,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter, int priority) : base
	(
		filter,
		DispatchKind.Reply,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Reply,
		3000,
		scheme,
		false
	)
	{
	}

	public ReplyHandlerAttribute(HandlerPriority priority, ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Reply,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public ReplyHandlerAttribute(int priority, ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Reply,
		priority,
		scheme,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter, HandlerPriority priority, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Reply,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter, int priority, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Reply,
		priority,
		scheme,
		false
	)
	{
	}

	public ReplyHandlerAttribute(object filter, int priority, ChoreScheme scheme, bool debug) : base
	(
		filter,
		DispatchKind.Reply,
		priority,
		scheme,
		debug
	)
	{
	}
}

/// <summary>
/// Request counterpart with the same overloads in a different order. Its kind is Request, which
/// DispatchAgent.Parse also leaves out of its groups.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class RequestHandlerAttribute : HandlerAttribute
{
	public RequestHandlerAttribute() : base
	(
		null,
		DispatchKind.Request,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter) : base
	(
		filter,
		DispatchKind.Request,
		3000,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 열거체.
	public RequestHandlerAttribute(HandlerPriority priority) : base
	(
		null,
		DispatchKind.Request,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, HandlerPriority priority) : base
	(
		filter,
		DispatchKind.Request,
		(int)priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	// 파견자 내의 핸들러 우선순위 숫자.
	public RequestHandlerAttribute(int priority) : base
	(
		null,
		DispatchKind.Request,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, int priority) : base
	(
		filter,
		DispatchKind.Request,
		priority,
		ChoreScheme.MultipleManaged,
		false
	)
	{
	}

	public RequestHandlerAttribute(ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Request,
		3000,
		scheme,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Request,
		3000,
		scheme,
		false
	)
	{
	}

	// 우선순위 객체는 2 인자이지만 어떤 인자 쌍으로 등록된 객체인지 다르므로 명시적으로 작성하도록 강제.
	public RequestHandlerAttribute(HandlerPriority priority, ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Request,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, HandlerPriority priority, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Request,
		(int)priority,
		scheme,
		false
	)
	{
	}

	public RequestHandlerAttribute(int priority, ChoreScheme scheme) : base
	(
		null,
		DispatchKind.Request,
		priority,
		scheme,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, int priority, ChoreScheme scheme) : base
	(
		filter,
		DispatchKind.Request,
		priority,
		scheme,
		false
	)
	{
	}

	public RequestHandlerAttribute(object filter, int priority, ChoreScheme scheme, bool debug) : base
	(
		filter,
		DispatchKind.Request,
		priority,
		scheme,
		debug
	)
	{
	}
}

} // namespace Melvezo
