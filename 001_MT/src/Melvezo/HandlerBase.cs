using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// Handler를 추상화한 타입
	/// </summary>
	public abstract class HandlerBase {
		public DelegateInfo			DelegateInfo;
		public HandlerDesc			Desc;

		/// <summary>
		/// Handler가 Group에서 Unregister되었는지 flag
		/// 데이터가 재사용되기 때문에 초기화 필수
		/// </summary>
		public bool					WillBeUnregistered;		// recycle 되기 때문에 초기화 필요

		/// <summary>
		/// delegate와 HandlerDesc를 설정하고 delegate 타입이 handler에 맞는지 여부를 반환
		/// </summary>
		public abstract bool Setup(Delegate dg, HandlerDesc desc);

		/// <summary>
		/// handler를 호출한 때에 필요에 따라 return에 의거해서 메시지전달을 중지할 수 있다.
		/// false : 메시지 전달을 계속
		/// true : 메시지 전달 중지
		/// </summary>
		public abstract bool Handle(object msg);

		protected HandlerBase() { }

		/// <summary>
		/// HandlerPool에 의해 회수될 때 handler 내부 정보를 해제한다.
		/// 내부적으로 Setup()을 호출해서 구현하므로 Setup()의 구현을 보장해야함
		/// </summary>
		public virtual void Cleanup() {
			// Resets through Setup with a null delegate. The false that Setup then returns is
			// ignored here.
			Setup(null, HandlerDesc.Default);
		}

		/// <summary>
		/// 메시지 처리 핸들러를 디버그 출력할 때 사용하는 문자열을 반환
		/// </summary>
		public abstract string Dump();

		/// <summary>
		/// handler가 tiral 특성을 포함해서 완전히 일치
		/// Unregister 처리에서 사용
		/// </summary>
		public bool Equals(DelegateInfo dgInfo, HandlerDesc desc) {
			// Debug and Once are not compared, so an unregister request without Once still matches
			// a handler registered with it.
			return (DelegateInfo.Equals(dgInfo) && Desc.TraitEquals(desc));
		}

		/// <summary>
		/// EqualityComparer 구현을 위해서 DelegateInfo와 desc를 기준으로 일치하는지 여부를 반환
		/// 내부에서 WillBeUnregistered 변수를 체크하지 않음
		/// </summary>
		public bool Equals(HandlerBase h) {
			return (DelegateInfo.Equals(h.DelegateInfo) && Desc.TraitEquals(h.Desc));
		}
	}

	/// <summary>
	/// 일반형 메시지를 처리하는 Handler
	/// </summary>
	public class RegularHandler<T> : HandlerBase where T : MessageCore {
		Action<T> handler;
		public RegularHandler() { }

		public override bool Setup(Delegate dg, HandlerDesc desc) {
			DelegateInfo = new DelegateInfo(dg);
			Desc = desc;
			WillBeUnregistered = false;
			handler = dg as Action<T>;
			return (handler != null);
		}

		public override bool Handle(object msg) {
			handler(msg as T);
			// Regular handlers never stop the chain.
			return false;
		}

		public override string Dump() {
			return handler.Method.DumpString() + " / " + Desc.Priority;
		}
	}

	/// <summary>
	/// chaining용 메시지를 처리하는 Handler
	/// </summary>
	public class ChainHandler<T> : HandlerBase where T : MessageCore {
		Func<T, bool> handler;
		public ChainHandler() { }

		public override bool Setup(Delegate dg, HandlerDesc desc) {
			DelegateInfo = new DelegateInfo(dg);
			Desc = desc;
			WillBeUnregistered = false;
			handler = dg as Func<T, bool>;
			return (handler != null);
		}

		public override bool Handle(object msg) {
			return handler(msg as T);
		}

		public override string Dump() {
			return handler.Method.DumpString() + " / " + Desc.Priority;
		}
	}

	/// <summary>
	/// Chore 실행 관련 정보를 포함한 메시지를 처리하는 Handler
	/// </summary>
	public class ChoreHandler<T> : HandlerBase where T : MessageCore {
		bool						isInitialized;
		Func<T, IEnumerator>		handler;
		List<Chore>					chores = new List<Chore>();

		public ChoreHandler() { }

		public override bool Setup(Delegate dg, HandlerDesc desc) {
			// Releases chores kept from the previous use of this recycled instance before the new
			// delegate is set.
			Cleanup();
			DelegateInfo = new DelegateInfo(dg);
			Desc = desc;
			WillBeUnregistered = false;
			handler = dg as Func<T, IEnumerator>;
			isInitialized = true;
			return (handler != null);
		}

		public override void Cleanup() {
			if (!isInitialized) {
				return;
            }

			if (chores.Count > 0) {
				// Manager가 붙은 항목은 파람으로 전달된 Chore를 해제하므로 재활용되는 경우 문제됨
				if (Desc.Scheme == ChoreScheme.SingleManaged || Desc.Scheme == ChoreScheme.SingleRebootManaged || Desc.Scheme == ChoreScheme.MultipleManaged) {
					chores.CancelAll();
                }
				chores.Clear();
            }

			handler = null;
			DelegateInfo = DelegateInfo.Null;
			Desc = HandlerDesc.Default;
			isInitialized = false;
        }

		public override bool Handle(object msg) {
			// The Single schemes keep at most one chore, so only index 0 is looked at.
			Chore firstChore = (chores.Count > 0) ? chores[0] : null;
			switch (Desc.Scheme) {
			case ChoreScheme.Single:
			case ChoreScheme.SingleManaged:
				if (firstChore != null) {
					// While the previous chore is still running, the new message is dropped and no
					// chore is started.
					if (firstChore.IsExecuting) {
						break;
                    }
					chores.RemoveAt(0);
                }
				chores.Add(ExecuteChore(msg));
				break;
			case ChoreScheme.SingleReboot:
			case ChoreScheme.SingleRebootManaged:
				if (firstChore != null) {
					if (firstChore.IsExecuting) {
						// The running chore is cancelled and replaced, so the latest message wins.
						firstChore.Cancel();
                    }
					chores.RemoveAt(0);
                }
				chores.Add(ExecuteChore(msg));
				break;
			case ChoreScheme.Multiple:
				// The chore is not kept, so Cleanup cannot cancel it.
				ExecuteChore(msg);
				break;
			case ChoreScheme.MultipleManaged:
				// RemoveAt의 List항목 이동 낭비를 줄이기 위해 switching 기법을 사용
				for (int i = 0; i < chores.Count; i++) {
					Chore chore = chores[i];
					if (!chore.IsExecuting) {
						// i-- makes the loop look at index i again, since after removal it holds
						// another element.
						chores.SwitchingRemoveAt(i--);
                    }
				}
				chores.Add(ExecuteChore(msg));
				break;
			default:
				Debug.LogError("ChoreHandler.Handle(): Can't reach here: " + typeof(T).FullName);
				break;
			}

			return false;
		}

		public override string Dump() {
			return handler.Method.DumpString() + " / " + Desc.Priority + " / " + Desc.Scheme;
		}

		Chore ExecuteChore(object msg) {
			Chore chore = Chore.Create(handler(msg as T) as IEnumerator);
			chore.InternalName = INTERNAL_NAME;
			chore.Execute();
			return chore;
		}

		/// <summary>
		/// There is one value per closed generic type; for T named Foo it is "created from Foo
		/// message".
		/// </summary>
		static readonly string INTERNAL_NAME = "created from " + typeof(T).Name + " message";
	}

	/// <summary>
	/// thread 처리 메시지를 처리하는 Handler
	/// </summary>
	public class ThreadedHandler<T> : HandlerBase, IThreadedHandler where T : MessageCore {
		Action<T> handler;

		public ThreadedHandler() { }

		public override bool Setup(Delegate dg, HandlerDesc desc) {
			DelegateInfo = new DelegateInfo(dg);
			Desc = desc;
			WillBeUnregistered = false;
			handler = dg as Action<T>;
			return (handler != null);
		}

		public override bool Handle(object msg) {
			// This only queues the call. The delegate runs later on a pool worker, so it can never
			// stop the chain.
			GameSystem.DispatcherThreadPool.Handle(this, msg);
			return false;
        }

		public override string Dump() {
			return handler.Method.DumpString() + " / " + Desc.Priority + " / " + Desc.Scheme;
		}

		/// <summary>
		/// Runs on a pool worker thread, not on the thread that dispatched the message.
		/// </summary>
		void IThreadedHandler.Handle(object msg) {
			handler(msg as T);
		}
	}
}
