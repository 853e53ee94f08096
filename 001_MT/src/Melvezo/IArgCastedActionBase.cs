using System;

namespace Melvezo
{
	/// 인자를 형변환해서 호출하는 대리자 감싸개의 공통부.
	public interface IArgCastedActionBase
	{
		/// Delegate type.
		Type DelegateType { get; }

		/// Determines the delegate is set.
		bool IsSetuped { get; }

		/// Setup the delegate.
		void Setup(object method);
	}
}
