/*
 * Queues scene loads by priority and runs them one at a time in a chore created on registration.
 * Requests arrive either as LoadRequest messages or through Load, and both go through AddJob,
 * which places the job in the list and starts the chore. For each job, the chore starts an async
 * load and reports progress through the request callbacks and shared messages. A stand-by job
 * holds activation until an ApplyCall arrives. The chore then replies and removes the job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melvezo
{
	public class SceneLoadModule : Module {
		/// <summary>
		/// Created in OnRegistered, so AddJob, and with it Load, throws a null reference if called
		/// before registration.
		/// </summary>
		Chore loadingChore;

		class Job {
			public LoadRequest Request;
			public float StartTime;
			public bool Started;
			public AsyncOperation Op;
		}
		List<Job> jobs = new List<Job>();

		/// <summary>
		/// These message instances are reused for every dispatch, so their fields are overwritten
		/// for each scene.
		/// </summary>
		LoadStarted startedMsg = new LoadStarted();
		LoadProgress progressMsg = new LoadProgress();
		LoadCompleted completedMsg = new LoadCompleted();
		LoadStandBy standByMsg = new LoadStandBy();

		public class LoadRequest : RequestBase {
			public string SceneName;
			public int Priority;
			public bool StandBy;
			public bool Additive;
			public Action<string, bool, float> OnCompleted;
			public Action<string, float> OnProgress;
			public Action<string> OnStandBy;

			[Reply] public bool Success;
			[Reply] public float Elapsed;
		}

		public class LoadStarted : MessageBase {
			public string SceneName;
		}

		public class LoadCompleted : MessageBase {
			public string SceneName;
			public bool Success;
			public float Elapsed;
		}

		public class LoadProgress : MessageBase {
			public string SceneName;
			public float Rate;
		}

		public class LoadStandBy : MessageBase {
			public string SceneName;
		}

		public class ApplyCall : MessageBase {}

		public string CurrentLoadingScene { get; private set; }
		public bool Paused { get; set; }

		public SceneLoadModule() {}

		public override void OnRegistered() {
			loadingChore = Chore.Create(LoadingChore);
		}

		public override void Update() {}

		public override void OnUnregistering() {}

		[RequestHandler]
		void Handler_LoadRequest(LoadRequest req) {
			AddJob(req);
		}

		IEnumerator LoadingChore() {
			while(jobs.Count > 0) {
				while(Paused) yield return null;

				// Paused is checked only before a job starts; a load already in progress keeps
				// running.
				var job = jobs[0];
				var req = job.Request;
				CurrentLoadingScene = req.SceneName;
				job.Started = true;
				job.StartTime = TimeEx.RealtimeSinceStartup;
				req.Success = false;
				startedMsg.SceneName = req.SceneName; startedMsg.Dispatch(startedMsg.SceneName);
				job.Op = SceneManager.LoadSceneAsync(req.SceneName, req.Additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				if(job.Op != null) {
					// With activation turned off, Unity holds the async load at 0.9 progress,
					// which is why the loop below breaks there for stand-by jobs.
					job.Op.allowSceneActivation = !req.StandBy;
					yield return null;
					while(!job.Op.isDone) {
						if(req.StandBy && job.Op.progress >= 0.9f) break;
						if(req.OnProgress != null) req.OnProgress(req.SceneName, job.Op.progress);
						progressMsg.SceneName = req.SceneName; progressMsg.Rate = job.Op.progress;
						progressMsg.Dispatch(progressMsg.SceneName);
						yield return null;
					}
					if(req.StandBy) {
						if(req.OnStandBy != null) req.OnStandBy(req.SceneName);
						standByMsg.SceneName = req.SceneName; standByMsg.Dispatch(standByMsg.SceneName);
						yield return WaitFor.Message<ApplyCall>();
						job.Op.allowSceneActivation = true;
						yield return null;
					}
					// Reached only when LoadSceneAsync returned an operation; otherwise Success
					// stays false and the job still completes and replies.
					req.Success = true;
				}
				var elapsed = TimeEx.RealtimeSinceStartup - job.StartTime;
				if(req.OnCompleted != null) req.OnCompleted(req.SceneName, req.Success, elapsed);
				req.Elapsed = elapsed; req.Reply();
				completedMsg.SceneName = req.SceneName; completedMsg.Success = req.Success; completedMsg.Elapsed = elapsed;
				completedMsg.Dispatch(completedMsg.SceneName);
				// The head job is removed only after it completes, so while it loads it stays at
				// index 0 with Started set, which AddJob relies on.
				jobs.RemoveAt(0);
			}
		}

		public void Load(string sceneName, int priority = 0, bool additive = false, bool standBy = false,
				Action<string, bool, float> onCompleted = null, Action<string, float> onProgress = null, Action<string> onStandBy = null) {
			var req = new LoadRequest();
			req.SceneName = sceneName; req.Priority = priority; req.StandBy = standBy;
			req.OnCompleted = onCompleted; req.OnProgress = onProgress; req.OnStandBy = onStandBy;
			req.Additive = additive;
			req.Filter = this;
			AddJob(req);
		}

		public bool Apply() {
			return new ApplyCall().Dispatch();
		}

		/// <summary>
		/// Inserts the job before the first job of strictly lower priority, skipping a started
		/// head, so equal priorities keep arrival order. For example, queue 5(running),3,1 plus a
		/// new 4 gives 5,4,3,1, and queue 1(running),0 plus a new 2 passes the head and inserts at
		/// index 1. When no lower-priority job exists, index stays -1.
		/// </summary>
		void AddJob(LoadRequest req) {
			var job = new Job();
			job.Request = req;
			job.Started = false;
			int index = -1;
			for(int i = 0; i < jobs.Count; i++) {
				var item = jobs[i];
				if(item.Request.Priority < req.Priority) {
					if(i == 0 && item.Started) continue;
					index = i;
					break;
				}
			}
			jobs.InsertOrAdd(index, job);
			loadingChore.Execute();
		}
	}
}
