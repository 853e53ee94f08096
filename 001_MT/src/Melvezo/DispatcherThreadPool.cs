/*
 * Runs IThreadedHandler work items on a set of background threads that is created on first use.
 * Handle queues a WorkLoad under lockObj, and on the first call Startup creates the workers and
 * puts them in the waiting list. If a worker is waiting, it is moved to the working list and
 * signalled. A signalled worker keeps pulling items through RequestWorkload, which moves it back
 * to waiting once the queue is empty. The queue and both lists change only under lockObj.
 * Initialize must run before Handle, and Cleanup stops the threads and returns the pool to the
 * uninitialized state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// Dispatcher event의 처리를 처리하는 worker thread 집합
	/// </summary>
	public class DispatcherThreadPool {
		private class WorkLoad {
			public IThreadedHandler	Handler;
			public object			Argument;
		}

		/// <summary>
		/// Each worker owns one background thread that sleeps on its AutoResetEvent until
		/// CommandWork or CommandExit sets the event.
		/// </summary>
		private class Worker {
			public int					Id;

			DispatcherThreadPool		pool;
			AutoResetEvent				autoEvent;
			Thread						thread;
			bool						commandExit;

			public Worker(int id, DispatcherThreadPool pool_) {
				Id = id;
				pool = pool_;
				autoEvent = new AutoResetEvent(false);
				thread = new Thread(Main);
				thread.Name = "Dispatcher Thread Pool";
				thread.IsBackground = true;
				thread.Start();
            }

			public void CommandWork() {
				autoEvent.Set();
            }

			public void CommandExit() {
				// The flag is set before the event so that the woken thread leaves its loop
				// instead of pulling more work.
				commandExit = true;
				autoEvent.Set();
			}

			public void Abort() {
				thread.Abort();
				autoEvent.Close();
			}

			void Main() {
				// After each wake-up the inner loop keeps pulling work until the queue is empty,
				// so one signal can serve several queued items.
				while (autoEvent.WaitOne()) {
					if (commandExit) {
						break;
                    }

					for (; ; ) {
						// A null result means the pool has already moved this worker from workings
						// back to waitings.
						WorkLoad workload = pool.RequestWorkload(this);
						if (workload == null) {
							break;
                        }
						Process(workload);
                    }
                }

				autoEvent.Close();
            }

			void Process(WorkLoad workload) {
				try {
					workload.Handler.Handle(workload.Argument);
				} catch (Exception e) {
					// A handler exception is logged here so the worker thread keeps running and
					// stays in the pool.
					Debug.LogException(e);
                }
			}
		}

		public const int					CLEANUP_WAIT_MS = 100;
		const int							WORKLOAD_WARNING_COUNT = 10;

		public int							WorkerCount { get; private set; }
		bool								isInitialized;
		bool								isStarted;
		bool								isCleaningUp;

		// workerList 변경시 lock 필요
		object								lockObj = new object();
		Queue<WorkLoad>						workLoads = new Queue<WorkLoad>();
		List<Worker>						waitings = new List<Worker>();
		List<Worker>						workings = new List<Worker>();

		public DispatcherThreadPool() {
			WorkerCount = 0;
        }

		public void Initialize() {
			isInitialized = true;
			ExecutionContextEx.SuppressFlow();
        }

		/// <summary>
		/// 워커스레드들을 정리
		/// 처리해야할 워크로드가 남아 있다면 잠시 대기한 다음 강제 종료시킨다.
		/// </summary>
		public void Cleanup(int waitTime = CLEANUP_WAIT_MS) {
			if (!isInitialized) {
				Debug.LogError("DispatcherThreadPool.Cleanup(): Not initialized");
				return;
            }

			// 정리 시작
			// - 남아 있는 작업이 있는 경우 완료시키기 위해 잠시 대기
			int workLoadsCount;
			int workingsCount;
			lock (lockObj) {
				if (!isStarted) {
					isInitialized = false;
					return;
                }
				// While this flag is set, Handle rejects new work, so the queue can only shrink
				// during the sleep below.
				isCleaningUp = true;
				workLoadsCount = workLoads.Count;
				workingsCount = workings.Count;
			}
			// The sleep happens only if work is queued or a worker is busy, which gives busy
			// workers one pause to finish before leftovers are dropped.
			if (workLoadsCount > 0 || workingsCount > 0) {
				Thread.Sleep(CLEANUP_WAIT_MS);
            }

			// 정리 수행
			lock (lockObj) {
				// 남아 있는 workLoad가 있는 경우는 별도로 통보
				int count = workLoads.Count;
				if (count > 0) {
					Debug.LogWarning("DispatcherThreadPool.Cleanup(): Workload dropped: " + count);
					workLoads.Clear();
				}

				// waiting 중인 worker들은 flow 종료 명령 발송
				for (int i = 0; i < waitings.Count; i++) {
					waitings[i].CommandExit();
                }
				waitings.Clear();

				// 작업중이던 worker들은 강제 종료
				for (int i = 0; i < workings.Count; i++) {
					// Workers that are still busy are aborted rather than signalled.
					workings[i].Abort();
				}
				workings.Clear();

				isCleaningUp = false;
				isStarted = false;
				isInitialized = false;
			}
		}

		/// <summary>
		/// 메시지처리를 worker에게 맡기는 인터페이스
		/// </summary>
		public void Handle(IThreadedHandler handler, object msg) {
			WorkLoad workload = new WorkLoad {
				Handler = handler,
				Argument = msg,
            };

			int workLoadsCount;
			lock (lockObj) {
				// 사실상 assert
				if (!isInitialized) {
					Debug.LogError("DispatcherThreadPool.Handle(): Not initialized: " + msg.GetType().FullName);
					return;
				}
				if (isCleaningUp) {
					Debug.LogError("DispatcherThreadPool.Handle(): Invoked while cleaning up: " + msg.GetType().FullName);
					return;
				}

				Startup();

				workLoads.Enqueue(workload);
				workLoadsCount = workLoads.Count;

				if (waitings.Count > 0) {
					// Only one waiting worker is woken per item, and workers that are already busy
					// also take queued items through RequestWorkload.
					Worker worker = waitings.RemoveLast();
					workings.Add(worker);
					worker.CommandWork();
				}
			}

			if (workLoadsCount >= WORKLOAD_WARNING_COUNT) {
				Debug.LogWarning("DispatcherThreadPool.Handle(): Too many workload left: " + workLoadsCount);
            }
		}

		/// <summary>
		/// Handle() 이전에 호출해야함
		/// </summary>
		public void SetWorkerCount(int count) {
			if (isStarted) {
				Debug.LogWarning("DispatcherThreadPool.SetWorkerCount(): Should be called before Handle()");
				return;
            }
			WorkerCount = count;
		}

		// 내부 메서드

		/// <summary>
		/// Worker 스레드를 생성하고 초기화하는 작업을 수행한다.
		/// </summary>
		void Startup() {
			if (isStarted) {
				return;
            }
			// A count of zero means one worker per processor reported by
			// SystemInfo.processorCount, e.g. 8 workers on an 8-core device.
			int count = (WorkerCount == 0) ? SystemInfo.processorCount : WorkerCount;
            for (int i = 0; i < count; i++) {
				waitings.Add(new Worker(i, this));
            }
			isStarted = true;
        }

		/// <summary>
		/// worker에 의해 호출됨
		/// 작업을 불러오고 할 작업이 더 이상 남아있지 않으면 대기목록으로 이전한다.
		/// </summary>
		WorkLoad RequestWorkload(Worker worker) {
			lock (lockObj) {
				if (workLoads.Count > 0) {
					return workLoads.Dequeue();
                }
				// The worker moves to waitings under the same lock as the empty check, so a later
				// Handle call always sees it and wakes it for new work.
				workings.Remove(worker);
				waitings.Add(worker);
			}
			return null;
		}
	}
}
