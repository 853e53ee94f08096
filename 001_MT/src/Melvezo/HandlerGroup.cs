using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// HandlerGroup<T>의 기반 타입
	/// 핸들러 추가/제거 pending 요청에 사용하는 타입을 정의한다.
	/// </summary>
	public class HandlerGroupBase {
		/// <summary>
		/// 핸들러 추가/제거 요청인 경우 추가에 필요한 정보(handler/meesage type)를 기록하는 타입
		/// HandlerGroup<T>.pendingArgs 변수로 사용
		/// </summary>
		protected struct PendingArg {
			/// <summary>
			/// Handler set means a register request. Handler null means an unregister request that
			/// uses DgInfo and Desc.
			/// </summary>
			public HandlerBase		Handler;
			public DelegateInfo		DgInfo;
			public HandlerDesc		Desc;
			public object			Filter;

			public bool IsRegisteringArg {
				get { return (Handler != null); }
			}
		}

		public HandlerGroupBase() { }
	}

	/// <summary>
	/// Message 별로 handler를 관리하는 타입
	/// </summary>
	public class HandlerGroup<T> : HandlerGroupBase, IHandlerGroup where T : MessageCore {
		/// <summary>
		/// receiver에 attach되어 msg dispatch에 사용하는 handler들을 Message별로 보관하는 타입
		/// HandlerGroup<T>은 Message별로 handler를 분리하고 있고, handler는 ReceiverHandlerSet가 감싸고 있는 관계
		/// HandlerGroup.receiverToHandlerSet 변수로 사용
		/// </summary>
		class ReceiverHandlerSet {
			/// <summary>
			/// Each receiver has at most one general handler and one handler per filter. Duplicates
			/// are logged.
			/// </summary>
			public HandlerBase						GeneralHandler;
			public Dictionary<object, HandlerBase>	FilterToHandler = new Dictionary<object, HandlerBase>();
		}

		// 관리용
		HandlerPool								pool;

		int										handlingCount;	// 핸들러 실행 중 등록/해제를 pending하기 위해 실행중인 Handle() 수 체크

		/// <summary>
		/// filter가 없는 핸들러 목록이 저장된다.
		/// </summary>
		List<HandlerBase>						generalHandlers = new List<HandlerBase>();

		/// <summary>
		/// filter가 있는 핸들러 목록이 저장된다.
		/// </summary>
		Dictionary<object,
				List<HandlerBase>>				filterToHandlers = new Dictionary<object, List<HandlerBase>>();

		/// <summary>
		/// receiver(delegate의 target)별 핸들러 set 목록이 저장됨.
		/// </summary>
		Dictionary<object, ReceiverHandlerSet>	receiverToHandlerSet = new Dictionary<object, ReceiverHandlerSet>();

		/// <summary>
		/// 핸들러 추가/제거 요청이 pending되는 목록이 저장된다.
		/// 핸들러가 수행중일 때 핸들러 추가/제거를 허용하면 Enumerator 오류가 발생할 수 있으므로 pending 처리된다.
		/// </summary>
		List<PendingArg>						pendingArgs = new List<PendingArg>();

		public Type Type {
			get { return typeof(T); }
		}

		public void Setup(HandlerPool pool_) {
			pool = pool_;
			generalHandlers.Clear();
			filterToHandlers.Clear();
			receiverToHandlerSet.Clear();
			pendingArgs.Clear();
		}

		/// <summary>
		/// msg에 filter가 있으면 지정 filter를 사용하는 핸들러와 나머지 핸들러를 priority 순으로 실행한다.
		/// </summary>
		/// <returns>
		/// true는 return to sender 의미로 핸들러를 실행 시 true를 반환하면 핸들러 실행이 중단된다.
		/// </returns>
		public bool Handle(object receiver, MessageCore msg) {
			// Nested dispatches of this message type raise the count further. Pending requests run
			// only when the outermost call finishes, and DoHandle catches exceptions, so the
			// decrement always runs.
			handlingCount++;
			// A null receiver dispatches to every handler. Otherwise only that receiver's handler
			// set is used.
			bool result = (receiver == null) ? DoHandle(msg) : DoHandle(receiver, msg);
			handlingCount--;

			if (handlingCount == 0) {
				// 핸들러 실행 도중 들어온 등록/해제 요청은 실행이 끝난 다음 처리한다.
				ProcessPendingRequest();
			}
			return result;
		}

		/// <summary>
		/// handler 추가 요청을 처리, invoke/pending 2가지 경우로 처리된다.
		/// 실행 중인 핸들러가 있는 경우 핸들러의 추가는 등록요청시점에 적용되지 않고,
		/// 실행 중인 핸들러들이 실행된 이후에 추가된다.
		/// </summary>
		public bool Register(Delegate dg, object filter, HandlerDesc desc) {
			HandlerBase handler = pool.Spawn<T>(dg, desc);
			if (handler == null) {
				Debug.LogError("HandlerGroup.Register(): Handler signature invalid: " + dg.GetType().GetCodableName());
				return false;
			}

			// Inserting into a list that is being walked would shift the dispatch indices, so the
			// insert waits until dispatch ends.
			if (0 < handlingCount) {
				PendRegistering(handler, filter);
			} else {
				DoRegister(handler, filter);
			}
			return true;
		}

		public bool IsRegistered(Delegate dg, object filter, HandlerDesc desc) {
			return (SearchEnabledHandler(new DelegateInfo(dg), filter, desc) != null);
		}

		/// <summary>
		/// handler 제거 요청을 처리한다.
		/// 실행 중인 핸들러가 있는 경우 제거하려는 handler는 invoke list에 남아있으므로 WillBeUnregistered 플래그로
		/// 현재 호출이 중단되도록 표시한 다음 추가한 것과 동일하게 pending 처리하여 이후에 제거하도록 한다.
		/// </summary>
		public bool Unregister(DelegateInfo dgInfo, object filter, HandlerDesc desc) {
			if (0 < handlingCount) {
				// Marking first makes the current dispatch skip the handler. The real removal
				// waits for the pending pass.
				MarkWillBeUnregistered(dgInfo, filter, desc);
				PendUnregistering(dgInfo, filter, desc);
				return true;
            }

			return DoUnregister(dgInfo, filter, desc);
        }

		/// <summary>
		/// 주어진 파라미터와 일치하는 모든 핸들러를 Unregister 한다.
		/// </summary>
		public bool UnregisterAllByFilter(object filter) {
			List<HandlerBase> list = GetHandlerList(filter);
			if (list == null) {
				return false;
			}

			int count = list.Count;
			if (0 < handlingCount) {
				// Each call marks the first still-enabled match, so duplicate registrations are
				// marked one per call.
				for (int i = (count - 1); 0 <= i; i--) {
					HandlerBase handler = list[i];
					Unregister(handler.DelegateInfo, filter, handler.Desc);
				}
			} else {
				foreach (HandlerBase handler in list) {
					RemoveFromReceiverHandlerSet(handler, filter);
					pool.Despawn(handler);
				}
				list.Clear();

				// The general list is kept and reused. Only filter lists are removed and returned
				// to the pool.
				if (filter != null) {
					filterToHandlers.Remove(filter);
					pool.Despawn(list);
				}
			}

			// True when the list had any handler, including ones already marked.
			return (0 < count);
		}

		/// <summary>
		/// 주어진 파라미터와 일치하는 핸들러 목록을 반환
		/// 등록된 핸들러가 없는 경우 null을 반환함
		/// </summary>
		public List<HandlerBase> GetHandlerList(object filter) {
			// generalHandlers is never null, so null comes back only for a filter that has no
			// list.
			return (filter == null) ? generalHandlers
				: filterToHandlers.GetOrDefault(filter);
		}

		public void GetFilters(List<object> filters) {
			filters.Clear();
			foreach (object f in filterToHandlers.Keys) {
				filters.Add(f);
			}
		}

		/// <summary>
		/// filter가 일치하는 핸들러 목록에 핸들러가 존재하는지 검색해서 반환한다.
		/// 검색된 핸들러 중 WillBeUnregistered가 true인 항목은 미리 제거대기중인 항목이므로 제외함
		/// </summary>
		HandlerBase SearchEnabledHandler(DelegateInfo dgInfo, object filter, HandlerDesc desc) {
			var handlers = GetHandlerList(filter);
			if (handlers == null) {
				return null;
			}
			int index = FindEnabledHandlerIndex(handlers, dgInfo, desc);
			return (0 <= index) ? handlers[index] : null;
		}

		/// <summary>
		/// 리스트 에서 WillBeUnregistered=false이고 DelegateInfo와 desc가 일치하는 HandlerBase의 index를 반환
		/// 일치하는 항목이 없는 경우 -1가 반환됨
		/// </summary>
		int FindEnabledHandlerIndex(List<HandlerBase> handlers, DelegateInfo dgInfo, HandlerDesc desc) {
			for (int i = 0; i < handlers.Count; i++) {
				HandlerBase h = handlers[i];
				// WillBeUnregistered == true 인 항목은 제거 대기중인 상태
				// 제거 pending 상태에서 동일한 핸들러를 동일 filter로 또 추가할 수 있으므로 검색시 WillBeUnregistered가
				// false인 데이터만 일치하는지 비교
				if (h.WillBeUnregistered) {
					continue;
                }
				if (h.Equals(dgInfo, desc)) {
					return i;
                }
			}
			return -1;
		}

		/// <summary>
		/// 리스트에서 DelegateInfo와 desc가 일치하는 HandlerBase의 index를 반환
		/// 일치하는 항목이 없는 경우 -1가 반환됨
		/// </summary>
		int FindHandlerIndex(List<HandlerBase> handlers, DelegateInfo dgInfo, HandlerDesc desc) {
			// Marked handlers are included, because a pending unregister must still find the
			// handler it marked. With equal priority, the one registered first sorts earlier and
			// is found first.
			for (int i = 0; i < handlers.Count; i++) {
				if (handlers[i].Equals(dgInfo, desc)) {
					return i;
                }
			}
			return -1;
		}

		void PendRegistering(HandlerBase handler, object filter) {
			PendingArg arg = new PendingArg();
			arg.Handler = handler;
			arg.Filter = filter;
			pendingArgs.Add(arg);
		}

		void PendUnregistering(DelegateInfo dgInfo, object filter, HandlerDesc desc) {
			PendingArg arg = new PendingArg();
			arg.DgInfo = dgInfo;
			arg.Desc = desc;
			arg.Filter = filter;
			pendingArgs.Add(arg);
		}

		void ProcessPendingRequest() {
			// Requests are applied in the order they were made, so a register followed by an
			// unregister of the same handler cancels out.
			foreach (PendingArg arg in pendingArgs) {
				if (arg.IsRegisteringArg) {
					DoRegister(arg.Handler, arg.Filter);
				} else {
					DoUnregister(arg.DgInfo, arg.Filter, arg.Desc);
				}
			}
			pendingArgs.Clear();
		}

		bool DoHandle(MessageCore msg) {
			DispatchKind kind = msg.FlagKind;
			List<HandlerBase> targetList = (msg.Filter != null)
				? filterToHandlers.GetOrDefault(msg.Filter) : null;
			List<HandlerBase> generalList = generalHandlers;

			try {
				// handler 수행
				int filterIndex = 0;
				int generalIndex = 0;

				// filter 핸들러 list와 일반 핸들러 list는 각각 priority 순으로 정렬되어 있으므로
				// 두 list에서 priority가 앞서는 항목을 차례로 꺼내서 호출한다.
				// priority가 같으면 filter 핸들러가 먼저 호출된다.
				if (targetList != null) {
					for (;filterIndex < targetList.Count && generalIndex < generalList.Count;) {
						// Lower priority values run first. Filter [10,20] and general [10,15] run
						// as f10, g10, g15, f20.
						bool appliedFilter = (targetList[filterIndex].Desc.Priority <= generalList[generalIndex].Desc.Priority);
						HandlerBase h = appliedFilter ? targetList[filterIndex++] : generalList[generalIndex++];
						// The index still advances past marked handlers and handlers of another
						// dispatch kind.
						if (h.WillBeUnregistered || h.Desc.Kind != kind) {
							continue;
                        }
						// Set only when at least one handler actually runs.
						msg.FlagHandled = true;

						// Marked before the call, so a nested dispatch from inside the handler
						// will not run it again.
						if (h.Desc.Once) {
							MarkUnregistered(h, appliedFilter ? msg.Filter : null);
						}

						bool stopChain = h.Handle(msg);
						if (stopChain) {
							return true;
						}
					}
				}

				// 한쪽 list를 모두 처리한 다음 남은 list의 나머지 핸들러를 처리함
				List<HandlerBase> remainingList = (targetList != null && filterIndex < targetList.Count) ? targetList : generalList;
				int remainingIndex = (remainingList == targetList) ? filterIndex : generalIndex;
				for (int i = remainingIndex; i < remainingList.Count; i++) {
					HandlerBase h = remainingList[i];
					if (h.WillBeUnregistered || h.Desc.Kind != kind) {
						continue;
                    }
					msg.FlagHandled = true;

					if (h.Desc.Once) {
						MarkUnregistered(h, (remainingList == targetList) ? msg.Filter : null);
                    }

					bool stopChain = h.Handle(msg);
					if (stopChain) {
						return true;
					}
				}
			} catch (Exception e) {
				Debug.LogException(e);
            }
			return false;
		}

		bool DoHandle(object receiver, MessageCore msg) {
			ReceiverHandlerSet handlerSet = receiverToHandlerSet.GetOrDefault(receiver);
			if (handlerSet == null) {
				return false;
			}

			DispatchKind kind = msg.FlagKind;
			// The filter handler runs before the general one, with no priority merge. Once
			// handlers are never in receiver sets, so nothing is marked here.
			HandlerBase targetHandler = (msg.Filter != null) ? handlerSet.FilterToHandler.GetOrDefault(msg.Filter) : null;
			HandlerBase generalHandler = handlerSet.GeneralHandler;

			try {
				if (targetHandler != null && !targetHandler.WillBeUnregistered && targetHandler.Desc.Kind == kind) {
					msg.FlagHandled = true;
					bool stopChain = targetHandler.Handle(msg);
					if (stopChain) {
						return true;
					}
				}

				if (generalHandler != null && !generalHandler.WillBeUnregistered && generalHandler.Desc.Kind == kind) {
					msg.FlagHandled = true;
					bool stopChain = generalHandler.Handle(msg);
					if (stopChain) {
						return true;
					}
				}
			} catch (Exception e) {
				Debug.LogException(e);
            }
			return false;
		}

		void DoRegister(HandlerBase handler, object filter) {
			var list = GetHandlerList(filter);
			if (list == null) {
				// Only a filter can miss a list, because the general list always exists.
				list = pool.SpawnList();
				filterToHandlers.Add(filter, list);
			}

			bool inserted = false;
			// The new handler goes after the last one with priority <= its own, so equal
			// priorities keep registration order. Adding 5 to [0,5,5,9] puts it at index 3.
			for (int i = list.Count - 1; 0 <= i; i--) {
				HandlerBase h = list[i];
				if (h.Desc.Priority <= handler.Desc.Priority) {
					list.Insert(i + 1, handler);
					inserted = true;
					break;
				}
			}

			if (!inserted) {
				list.Insert(0, handler);
			}

			AddToReceiverHandlerSet(handler, filter);
		}

		void AddToReceiverHandlerSet(HandlerBase handler, object filter) {
			object receiver = handler.DelegateInfo.Target;
			// Delegates with no target and Once handlers are not indexed by receiver, so dispatch
			// to a single receiver never reaches them.
			if (receiver == null || handler.Desc.Once) {
				return;
			}

			ReceiverHandlerSet handlerSet = receiverToHandlerSet.GetOrDefault(receiver);
			if (handlerSet == null) {
				handlerSet = pool.SpawnGeneric<ReceiverHandlerSet>();
				receiverToHandlerSet.Add(receiver, handlerSet);
			}

			if (filter == null) {
				if (handlerSet.GeneralHandler != null) {
					Debug.LogError("HandlerGroup.AddToReceiverHandlerSet(): Handler duplicated: " + handler.DelegateInfo.Method.DumpString() + " / (null)");
				}
				// The older handler is replaced in the set after logging, but it stays in the
				// handler lists.
				handlerSet.GeneralHandler = handler;
			} else {
				// TryAdd keeps the existing handler in the set.
				if (!handlerSet.FilterToHandler.TryAdd(filter, handler)) {
					Debug.LogError("HandlerGroup.AddToReceiverHandlerSet(): Handler duplicated: " + handler.DelegateInfo.Method.DumpString() + " / " + filter);
				}
			}
		}

		/// <summary>
		/// 같은 시그니처를 가진 핸들러가 검색되면 메시지를 출력
		/// </summary>
		[System.Diagnostics.Conditional("SUF_DEBUG")]
		void DebugCheckSameHandler(List<HandlerBase> list, HandlerBase handler, object filter) {
			int index = FindEnabledHandlerIndex(list, handler.DelegateInfo, handler.Desc);
			if (0 <= index) {
				Debug.LogError("!!Same handler registered!! Filter: " + filter + " / Handler: " + handler.Dump());
			}
		}

		/// <summary>
		/// 두 핸들러가 일치하지 않으면 메시지를 출력
		/// </summary>
		[System.Diagnostics.Conditional("SUF_DEBUG")]
		void DebugCheckSameHandler(HandlerBase lhs, HandlerBase rhs, object filter) {
			if (!lhs.Equals(rhs)) {
				Debug.LogError("Handler should be same: Filter: " + filter + " / Lhs: " + lhs.Dump() + " / Rhs: " + rhs.Dump());
			}
		}

		void MarkWillBeUnregistered(DelegateInfo dgInfo, object filter, HandlerDesc desc) {
			HandlerBase handler = SearchEnabledHandler(dgInfo, filter, desc);
			if (handler == null) {
				return;
			}
			handler.WillBeUnregistered = true;
        }

		bool DoUnregister(DelegateInfo dgInfo, object filter, HandlerDesc desc) {
			var list = GetHandlerList(filter);
			if (list == null) {
				return false;
			}

			int index = FindHandlerIndex(list, dgInfo, desc);
			if (index < 0) {
				return false;
			}

			HandlerBase handler = list[index];
			// This reads the handler's DelegateInfo and Desc, so it must run before the handler
			// goes back to the pool for reuse.
			RemoveFromReceiverHandlerSet(handler, filter);
			list.RemoveAt(index);
			pool.Despawn(handler);

			// Empty filter lists are dropped. The general list stays even when empty.
			if (list.Count == 0 && filter != null) {
				filterToHandlers.Remove(filter);
				pool.Despawn(list);
			}

			return true;
		}

		void RemoveFromReceiverHandlerSet(HandlerBase handler, object filter) {
			object receiver = handler.DelegateInfo.Target;
			if (receiver == null || handler.Desc.Once) {
				return;
			}

			ReceiverHandlerSet handlerSet = receiverToHandlerSet.GetOrDefault(receiver);
			if (handlerSet == null) {
				Debug.LogError("HandlerGroup.RemoveFromReceiverHandlerSet(): Unreachable: " + handler.Dump() + " / " + filter);
				return;
			}

			if (filter == null) {
				handlerSet.GeneralHandler = null;
			} else {
				handlerSet.FilterToHandler.Remove(filter);
			}

			// The set goes back to the pool once it holds no handler.
			if (handlerSet.GeneralHandler == null && handlerSet.FilterToHandler.Count == 0) {
				receiverToHandlerSet.Remove(receiver);
				pool.DespawnGeneric(handlerSet);
			}
		}

		/// <summary>
		/// once 핸들러는 dispatch 도중 즉시 제거하지 않고 WillBeUnregistered로 표시한 다음
		/// 제거 요청을 pending 한다.
		/// </summary>
		void MarkUnregistered(HandlerBase h, object filter) {
			h.WillBeUnregistered = true;
			// The filter passed is the one the handler was found under, null for the general list,
			// so the pending removal searches the right list.
			PendUnregistering(h.DelegateInfo, filter, h.Desc);
		}
	}
}
