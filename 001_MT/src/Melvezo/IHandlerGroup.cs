using System;

namespace Melvezo
{
	/// 메시지 타입 하나의 핸들러 묶음(HandlerGroup<T>)을 타입 인자 없이 다루기 위한 인터페이스.
	public interface IHandlerGroup
	{
		Type Type { get; }
		void Setup(HandlerPool pool);
		bool Handle(object receiver, MessageCore msg);
		bool Register(Delegate dg, object filter, HandlerDesc desc);
		bool IsRegistered(Delegate dg, object filter, HandlerDesc desc);
		bool Unregister(DelegateInfo dgInfo, object filter, HandlerDesc desc);
	}
}
