/*
 * Runs one background thread that waits on a list of wait handles and invokes the action
 * registered for whichever handle is signalled. Register and Unregister only queue requests under
 * a lock and set a command event. The worker thread merges those requests itself, so the routine
 * list and the handle array are touched only by that thread. Initialize must come first. Cleanup
 * sets the exit event and waits for the thread to finish, and aborts it after a timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Melvezo
{
	public class SharedExecution
	{
		public class Routine
		{
			public WaitHandle Handle;
			public Action Action;
			public bool Delete;
		}

		/// <summary>
		/// The enum values are slots in the handle array: 0 is the exit event, 1 is the new-routine
		/// event, and routines start at 2.
		/// </summary>
		enum Index { ExitCommand, NewServiceCommand, RoutineBase }
		const float DEFAULT_WAIT_TIME = 0.2f;

		object newRoutineLock = new object();
		List<Routine> newRoutines = new List<Routine>();

		/// <summary>
		/// Set by the worker in ThreadCleanup and polled by Cleanup on another thread.
		/// </summary>
		volatile bool threadTerminated = false;
		Thread thread = null;
		AutoResetEvent exitCommandEvent = null;
		AutoResetEvent newRoutineCommandEvent = null;

		List<Routine> routines = new List<Routine>();
		WaitHandle[] entireHandles = null;

		public bool IsInitialized { get { return thread != null; } }

		public SharedExecution() { }

		public bool Initialize()
		{
			if (!UnityPlatform.IsThreadSupported) return false;

			lock (newRoutineLock)
			{
				if (IsInitialized)
					return false;

				exitCommandEvent = new AutoResetEvent(false);
				newRoutineCommandEvent = new AutoResetEvent(false);
				threadTerminated = false;
				thread = new System.Threading.Thread(this.MainWrap);
				thread.Name = "SharedExecution";
				thread.Start();

				return true;
			}
		}

		public void Cleanup(float waitTime = DEFAULT_WAIT_TIME)
		{
			if (!UnityPlatform.IsThreadSupported) return;

			lock (newRoutineLock)
			{
				if (!IsInitialized)
					return;

				if (0 < newRoutines.Count)
				{
					Debug.LogWarning("SharedExecution.ThreadCleanup(): Remained newRoutines.Count: " + newRoutines.Count);
					newRoutines.Clear();
				}

				exitCommandEvent.Set();

				// A waitTime of zero or below falls back to 0.2 s.
				TimeTracker cancelTracker = TimeTracker.Create((0 < waitTime ? waitTime : DEFAULT_WAIT_TIME), ClockType.DateTime);
				while (!threadTerminated)
				{
					if (cancelTracker.IsIntervalOver)
					{
						Debug.LogError("SharedExecution.Cleanup(): Thread not exited. Abort.");
						thread.Abort();
						ThreadCleanup();
						break;
					}

					// Monitor.Wait briefly releases newRoutineLock. This lets the worker take that
					// lock for its final ThreadCleanup, which sets threadTerminated and ends this
					// loop.
					Monitor.Wait(newRoutineLock, 1);
				}
			}
		}

		public void Register(WaitHandle handle, Action action)
		{
			if (!UnityPlatform.IsThreadSupported)
			{
				Debug.LogError("SharedExecution.Register(): WebGL doesn't support Thread");
				return;
			}

			if (handle == null || action == null)
			{
				Debug.LogError("SharedExecution.Register(): Invalid Parameters");
				return;
			}

			var routine = new Routine();
			routine.Handle = handle;
			routine.Action = action;

			lock (newRoutineLock)
			{
				if (!IsInitialized)
				{
					Debug.LogError("SharedExecution.Register(): Accessing after cleaning up.");
					return;
				}

				newRoutines.Add(routine);
				newRoutineCommandEvent.Set();
			}
		}

		/// <summary>
		/// If a registration for the same handle is still queued, only that queued entry is
		/// removed; the match is on the handle alone, not the action. Otherwise a delete marker is
		/// queued. The method returns true even if the handle was never registered, and the worker
		/// logs that case when it merges.
		/// </summary>
		public bool Unregister(WaitHandle handle, Action action)
		{
			if (!UnityPlatform.IsThreadSupported)
			{
				Debug.LogError("SharedExecution.Unregister(): WebGL doesn't support Thread");
				return false;
			}

			if (handle == null || action == null)
			{
				Debug.LogError("SharedExecution.Register(): Invalid Parameters");
				return false;
			}

			var routine = new Routine();
			routine.Handle = handle;
			routine.Action = action;
			routine.Delete = true;

			lock (newRoutineLock)
			{
				if (!IsInitialized)
				{
					Debug.LogError("SharedExecution.Register(): Accessing after cleaning up.");
					return false;
				}

				for (int i = 0; i < newRoutines.Count; ++i)
				{
					var e = newRoutines[i];
					if (e.Handle == routine.Handle)
					{
						newRoutines.RemoveAt(i);
						return true;
					}
				}

				newRoutines.Add(routine);
				newRoutineCommandEvent.Set();
			}

			return true;
		}

		/// <summary>
		/// Catches anything thrown by Main so the exception is logged instead of escaping the
		/// thread.
		/// </summary>
		void MainWrap()
		{
			try
			{
				Main();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		void Main()
		{
			PrepareHandles();

			while (true)
			{
				// When several handles are signalled, WaitAny reports the lowest index, so exit
				// wins over new routines and earlier routines win over later ones. WaitAny accepts
				// at most 64 handles, which leaves room for 62 routines.
				int n = WaitHandle.WaitAny(entireHandles);
				if (n == (int)Index.ExitCommand) break;
				else if (n == (int)Index.NewServiceCommand)
				{
					MergeServiceCalls();
					PrepareHandles();
				}
				else
				{
					// Example: n = 3 gives serviceIndex 1, which is routines[1].
					int serviceIndex = n - (int)Index.RoutineBase;
					var service = routines[serviceIndex];
					try
					{
						service.Action();
					}
					catch (System.Exception e)
					{
						Debug.LogException(e);
						// A routine that throws is dropped permanently. The array is rebuilt so
						// that the remaining indices still match routines.
						routines.RemoveAt(serviceIndex);
						PrepareHandles();
					}
				}
			}

			lock (newRoutineLock)
				ThreadCleanup();

		}

		void PrepareHandles()
		{
			// Rebuilt after every change to routines, because a routine's array slot must equal
			// its list position plus RoutineBase.
			entireHandles = new WaitHandle[(int)Index.RoutineBase + routines.Count];
			entireHandles[0] = exitCommandEvent;
			entireHandles[1] = newRoutineCommandEvent;
			for (int i = 0; i < routines.Count; ++i)
				entireHandles[(int)Index.RoutineBase + i] = routines[i].Handle;
		}

		/// <summary>
		/// Applies queued requests in the order they arrived. A delete removes the first routine
		/// with the same handle.
		/// </summary>
		void MergeServiceCalls()
		{
			lock (newRoutineLock)
			{
				for (int n = 0; n < newRoutines.Count; ++n)
				{
					var nn = newRoutines[n];
					if (nn.Delete)
					{
						bool found = false;
						for (int i = 0; i < routines.Count; ++i)
						{
							var r = routines[i];
							if (r.Handle == nn.Handle)
							{
								routines.RemoveAt(i);
								found = true;
								break;
							}
						}
						if (!found)
							Debug.LogError("SharedExecution.MergeServiceCalls(): Failed to unregister");
					}
					else
					{
						routines.Add(nn);
					}
				}

				newRoutines.Clear();
			}
		}

		/// <summary>
		/// Runs either on the worker under the lock after exit, or in Cleanup after an abort.
		/// Nulling thread makes IsInitialized false, so Initialize can start a fresh thread later.
		/// </summary>
		void ThreadCleanup()
		{
			if (exitCommandEvent != null)
			{
				exitCommandEvent.Close();
				exitCommandEvent = null;
			}

			if (newRoutineCommandEvent != null)
			{
				newRoutineCommandEvent.Close();
				newRoutineCommandEvent = null;
			}

			if (0 < routines.Count)
			{
				Debug.LogWarning("SharedExecution.ThreadCleanup(): Remained routines.Count: " + routines.Count);
				routines.Clear();
			}

			thread = null;
			threadTerminated = true;
		}
	}
}
