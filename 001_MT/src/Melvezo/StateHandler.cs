using System;
using System.Collections.Generic;

namespace Melvezo
{
	/// FSM 이벤트 타입 하나의 상태별 핸들러.
	public abstract class StateHandler
	{
		/// 상태에 핸들러를 붙인다. 이미 있으면 false.
		public abstract bool Add(int stateInt, Delegate handler);

		/// 현재 상태의 핸들러에 이벤트를 보낸다.
		public abstract void Dispatch(int stateInt, object evt);
	}

	public class StateHandler<T> : StateHandler where T : class
	{
		private Dictionary<int, Action<T>> stateIntToHandler = new Dictionary<int, Action<T>>();

		public override bool Add(int stateInt, Delegate handler)
		{
			var action = handler as Action<T>;
			if (action == null)
			{
				return false;
			}
			return stateIntToHandler.TryAdd(stateInt, action);
		}

		public override void Dispatch(int stateInt, object evt)
		{
			var handler = stateIntToHandler.GetOrDefault(stateInt);
			if (handler != null)
			{
				handler(evt as T);
			}
		}
	}
}
