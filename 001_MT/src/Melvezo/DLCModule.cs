/*
 * Loads named DLC packages from a web folder into a folder under Application.persistentDataPath
 * and tracks them by name in DLCs. A LoadRequest creates one LoadedDLC and one LoadingChore per
 * DLC name, and later requests for the same name join that chore. The chore fetches List.txt,
 * reusing the local copy when a HEAD check matches its saved timestamp. It then parses the list,
 * downloads each listed file through HttpModule.DownloadRequest, replies to every queued request
 * and dispatches Loaded under the DLC name. ProbeRequest and VerifyRequest compare the server list
 * and files on disk against the local list without loading anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
	/// <summary>
	///	DLC 들의 로딩을 책임지는 모듈입니다. 로딩시 세부 과정까지 통합적으로 처리합니다.
	/// </summary>
	public class DLCModule : Module
	{
		/// <summary>
		/// DLCName is both the key in DLCs and the folder name under BasePath; SourceWebPath is the
		/// web folder that holds List.txt and every file listed in it.
		/// </summary>
		public class LoadRequest : SuccessRequestBase
		{
			public string DLCName;
			public string SourceWebPath;

			[Reply]
			public LoadedDLC DLC;	// Available only if Success

			public LoadRequest() {}
		}

		/// <summary>
		/// Fetches the server List.txt and sorts its entries into UpdatedFiles and UpToDateFiles
		/// against the local copy; UpdatedFilesTotalSize sums the sizes of the UpdatedFiles entries
		/// only.
		/// </summary>
		public class ProbeRequest : SuccessRequestBase
		{
			public string DLCName;
			public string SourceWebPath;

			[Reply]
			public long UpdatedFilesTotalSize;
			[Reply]
			public List<DLCMetaFile.ContentFile> UpdatedFiles;
			[Reply]
			public List<DLCMetaFile.ContentFile> UpToDateFiles;

			public ProbeRequest() {}
		}

		public class RenewRequest : SuccessRequestBase
		{
			public ProbeRequest ProbeRequest;

			[Reply]
			public LoadedDLC DLC;

			public RenewRequest() {}
		}

		/// <summary>
		/// With CheckHash false, a file counts as valid when it exists and its length matches
		/// List.txt; with CheckHash true, its MD5 must also match.
		/// </summary>
		public class VerifyRequest : SuccessRequestBase
		{
			public string DLCName;
			public bool CheckHash;

			[Reply]
			public List<DLCMetaFile.ContentFile> ValidFiles;
			[Reply]
			public List<DLCMetaFile.ContentFile> InvalidFiles;

			public VerifyRequest() {}
		}

		/// <summary>
		/// The handler answers true for any entry in DLCs, and that includes a DLC whose chore is
		/// still running, so check DLC.State.
		/// </summary>
		public class IsLoadedQuery : QueryBase
		{
			public string DLCName;

			public LoadedDLC DLC;	// Available only if IsLoaded returned true

			public IsLoadedQuery() {}
		}


		/// <summary>
		/// Dispatched under the DLC name; CurrentFileSequence is 1-based and DownloadedSize counts
		/// bytes across all files so far, not just the current one.
		/// </summary>
		public class DownloadProgress : MessageBase
		{
			public LoadedDLC DLC;			// Current LoadedDLC instance

			public int CurrentFileSequence;
			public int TotalFileCount;

			public long DownloadedSize;
			public long TotalSize;

			public DownloadProgress() {}
		}

		public class Loaded : MessageBase
		{
			public bool Success;
			public LoadedDLC DLC;	// Available only if Success

			public Loaded() {}
		}


		/// <summary>
		/// Bundle 들이 모인 DLC를 로드하고 Bundle Module 의 기본 경로로 설정하기 위한 요청을 만듭니다.
		/// 만일 로드된 리소스가 필요하지 않고 주로 DLC 진행 상황을 보고 싶다면 원본 LoadRequest 를 사용하면 됩니다.
		/// </summary>
		/// <param name="webPath">'dlclist.txt' 파일이 있는 웹 경로</param>
		public static LoadRequest MakeBundleLoadRequest(string webPath, string versionStr = null)
		{
			// Besides building the request, this points BundleModule.BasePath at the DLC folder as
			// a side effect, before any loading has happened.
			var bundleModule = GameSystem.FindModule<BundleModule>();
			if (bundleModule == null)
			{
				Debug.LogError("DLCModule.MakeBundleLoadRequest(): No Bundle Module.");
				return null;
			}

			var platformStr = BundleModule.PlatformString();
			// The DLC name and the web subfolder both come from the platform string, so each
			// platform keeps its own DLC folder and download source.
			var dlcName = $"Bundles-{platformStr}";

			// Relative path "DLC/Bundles-<platform>" mirrors the folder the handler builds from
			// BasePath when BaseFolder keeps its default "DLC".
			bundleModule.BasePath = "DLC/" + dlcName;

			var req = new LoadRequest();
			req.DLCName = dlcName;
			// With web path W, platform P and version V this gives W/P/V; with no version it gives
			// W/P.
			req.SourceWebPath = UnityPath.WebCombine(webPath, platformStr);
			if (!versionStr.IsNullOrEmpty())
				req.SourceWebPath = UnityPath.WebCombine(req.SourceWebPath, versionStr);

			return req;
		}

		/// <summary>
		/// Uses the same DLC name and W/P source as the bundle load request, but takes no version
		/// and leaves BundleModule untouched.
		/// </summary>
		public static ProbeRequest MakeBundleProbeRequest(string webPath)
		{
			var platformStr = BundleModule.PlatformString();
			var dlcName = $"Bundles-{platformStr}";

			var req = new ProbeRequest();
			req.DLCName = dlcName;
			req.SourceWebPath = UnityPath.WebCombine(webPath, platformStr);

			return req;
		}

		/// <summary>
		/// One instance runs per DLC name at a time. It holds every LoadRequest for that name and
		/// answers all of them together in Finish.
		/// </summary>
		private class LoadingChore : ChoreBase
		{
			public LoadedDLC DLC;

			/// <summary>
			/// Running total of bytes from files already finished in DownloadContents; OnProgress
			/// adds the current file's bytes to it.
			/// </summary>
			private long downloadedFileSize;	// Available after files are successfully loaded.

			/// <summary>
			/// Result of DownloadContents, which as a coroutine cannot return a value; it stays
			/// false when the loop stops early.
			/// </summary>
			private bool downloadContentsSuccess;
			private LoadSource listFileSource;
			private string listFileContent;     // UTF-8

			private List<LoadRequest> requests = new List<LoadRequest>();
			private DownloadProgress progressMsg = new DownloadProgress();


			public LoadingChore(LoadedDLC dlc, LoadRequest req)
			{
				this.DLC = dlc;
				requests.Add(req);
			}

			/// <summary>
			/// The list source decides the path. Web means the list changed, so every file is
			/// checked again. LatestCache downloads only if the last download never completed.
			/// OfflineCache never touches the network and needs the done-mark. None fails.
			/// </summary>
			public override IEnumerator Start()
			{
				yield return FetchListFile();

				switch (listFileSource)
				{
					case LoadSource.Web:
						// The done-mark is deleted before downloading, so an interrupted or failed
						// download leaves no mark. The next start then sees LatestCache without
						// the mark and downloads again.
						SetDownloadedMark(false);

						if (!ParseList(listFileContent))
						{
							Finish(LoadedDLC.LoadState.Failed);
							yield break;
						}

						// DownloadRequest keeps LocalAsCache at its default of true, so files
						// whose size and time still match the server are not fetched again.
						yield return DownloadContents();

						if (!downloadContentsSuccess)
						{
							Finish(LoadedDLC.LoadState.Failed);
							yield break;
						}

						Finish(LoadedDLC.LoadState.LoadedUpToDate);
						break;

					case LoadSource.LatestCache:
						if (!ParseList(listFileContent))
						{
							Finish(LoadedDLC.LoadState.Failed);
							yield break;
						}

						if (!GetDownloadedMark())
						{
							yield return DownloadContents();

							if (!downloadContentsSuccess)
							{
								Finish(LoadedDLC.LoadState.Failed);
								yield break;
							}
						}

						Finish(LoadedDLC.LoadState.LoadedUpToDate);
						break;

					case LoadSource.OfflineCache:
						if (!ParseList(listFileContent))
						{
							Finish(LoadedDLC.LoadState.Failed);
							yield break;
						}

						if (!GetDownloadedMark())
						{
							Finish(LoadedDLC.LoadState.Failed);
							yield break;
						}

						// Offline success ends in Loaded rather than LoadedUpToDate, because the
						// server could not be asked whether the list is current.
						Finish(LoadedDLC.LoadState.Loaded);
						break;

					case LoadSource.None:
						Finish(LoadedDLC.LoadState.Failed);
						break;
				}
			}

			/// <summary>
			/// The local cache counts only when both List.txt and its timestamp file exist. A
			/// failed HEAD falls back to the offline copy at once without trying GET. A failed GET
			/// falls back to it only when it exists.
			/// </summary>
			private IEnumerator FetchListFile()
			{
				var listWebPath = UnityPath.WebCombine(DLC.SourceWebPath, "List.txt");
				var uri = new Uri(listWebPath);

				var listFileInfo = FileInfoEx.Create(DLC.Meta.Path);
				string listTsPath = GetListTimestampFilePath();

				// Check if List.txt exists locally.
				bool isCacheReady = listFileInfo != null && File.Exists(listTsPath);
				if (isCacheReady)
				{
					// HEAD request
					var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
					headRequest.SetDisableCache(true);
					var headWait = WaitFor.Http(headRequest);
					yield return headWait;

					if (!headWait.IsResultOK())
					{
						FinishFetchListFile(LoadSource.OfflineCache);
						yield break;
					}

					long webSize = headWait.Response.GetContentLength();
					var webTime = headWait.Response.GetLastModifiedUtc();
					// Reads the first line, which holds the DateTime.ToBinary value written after
					// the last GET; the second line is not used.
					var listTsStr = File.ReadAllLines(listTsPath).SafeAccess(0);
					var listTsLong = listTsStr.ToLong();
					var listTs = DateTime.FromBinary(listTsLong);
					// Needs an exact match of length and Last-Modified; any difference, even one
					// second, triggers a full GET of List.txt.
					if (webSize == listFileInfo.Length && webTime == listTs)
					{
						FinishFetchListFile(LoadSource.LatestCache);
						yield break;
					}
				}

				// GET request
				var getRequest = new HTTPRequest(uri, HTTPMethods.Get);
				getRequest.SetDisableCache(false);
				var getWait = WaitFor.Http(getRequest);
				yield return getWait;

				if (!getWait.IsResultOK())
				{
					FinishFetchListFile(isCacheReady ? LoadSource.OfflineCache : LoadSource.None);
					yield break;
				}

				// Write down List.txt with its timestamp
				var content = getWait.Response.DataAsText;
				FileEx.WriteAllText(DLC.Meta.Path, content);
				IOSDeviceEx.SetNoBackupFlag(DLC.Meta.Path);

				var ts = getWait.Response.GetLastModifiedUtc();
				// Example contents: the ToBinary number on line one, then the same time in local
				// form on line two for reading by hand.
				var tsStr = $"{ts.ToBinary()}\n{ts.ToLocalTime()}";  // localtime is just for readability
				FileEx.WriteAllText(listTsPath, tsStr);
				IOSDeviceEx.SetNoBackupFlag(listTsPath);

				FinishFetchListFile(LoadSource.Web, content);
			}

			/// <summary>
			/// For cache sources the text is re-read from DLC.Meta.Path. For None, content is null,
			/// and Start fails before parsing it.
			/// </summary>
			private void FinishFetchListFile(LoadSource source, string content = null)
			{
				listFileSource = source;

				if (source == LoadSource.LatestCache || source == LoadSource.OfflineCache)
					listFileContent = File.ReadAllText(DLC.Meta.Path);
				else
					listFileContent = content;
			}


			public void AddRequest(LoadRequest req)
			{
				requests.Add(req);
			}


			/// <summary>
			/// Downloads files one at a time in list order and stops at the first connection
			/// failure or size mismatch. In that case the success flag stays false and no done-mark
			/// is written.
			/// </summary>
			private IEnumerator DownloadContents()
			{
				downloadContentsSuccess = false;
				downloadedFileSize = 0;

				progressMsg.DLC = DLC;
				progressMsg.TotalFileCount = DLC.Meta.Files.Count;
				progressMsg.TotalSize = DLC.TotalSize;

				var files = DLC.Meta.Files;
				for (int i = 0; i < files.Count; i++)
				{
					progressMsg.CurrentFileSequence = i + 1;
					progressMsg.DownloadedSize = downloadedFileSize;
					// Sent before each file starts, so listeners see the file number change even
					// for files served from cache with no progress callbacks.
					progressMsg.Dispatch(DLC.Def.Name);

					var f = files[i];

					var req = new HttpModule.DownloadRequest();
					req.LocalPath = f.FullPath;
					req.WebPath = UnityPath.WebCombine(DLC.SourceWebPath, f.Path);
					req.OnProgress = OnProgress;

					// to prevent unconnectable socket on garbage timeout setting
					req.TimeoutSecond = Mathf.Max(60, f.Size / 30 / 1024);      // => 60 ~ ((file size) / 30K)

					yield return WaitFor.Reply(req);

					if (!req.Success)
					{
						Debug.LogError($"LoadingChore.DownloadContents(): Connection Failed: {f.FullPath}");
						yield break;
					}

					// req.Size is either the HEAD content length on a cache hit or the downloaded
					// byte count, so both paths are checked against the list.
					if (req.Size != f.Size)
					{
						Debug.LogError($"LoadingChore.DownloadContents(): Size Mismatch: {f.FullPath} / {req.Size} / {f.Size}");
						yield break;
					}

					IOSDeviceEx.SetNoBackupFlag(req.LocalPath);
					downloadedFileSize += req.Size;
				}

				SetDownloadedMark(true);
				downloadContentsSuccess = true;
			}

			/// <summary>
			/// downloaded is the byte count within the current file, added to the bytes of earlier
			/// files to give a DLC-wide figure.
			/// </summary>
			private void OnProgress(HttpModule.DownloadRequest downloadRequest, long downloaded, long fileSize)
			{
				progressMsg.DownloadedSize = downloadedFileSize + downloaded;
				progressMsg.Dispatch(DLC.Def.Name);
			}

			/// <summary>
			/// Recomputes TotalSize from the parsed entries. A list that parses but has no files
			/// still counts as a failure.
			/// </summary>
			private bool ParseList(string listContent)
			{
				if (!DLC.Meta.Parse(listContent))
					return false;

				DLC.TotalSize = 0;
				var files = DLC.Meta.Files;
				for (int i = 0; i < files.Count; i++)
					DLC.TotalSize += files[i].Size;
				return files.Count > 0;
			}

			/// <summary>
			/// Sets the state first because success comes from DLC.IsLoaded. It then replies to
			/// every queued request with the same result and clears the queue before broadcasting
			/// Loaded.
			/// </summary>
			private void Finish(LoadedDLC.LoadState state)
			{
				DLC.State = state;

				bool success = DLC.IsLoaded;
				for (int i = 0; i < requests.Count; i++)
				{
					var r = requests[i];
					r.Success = success;
					r.DLC = DLC;
					r.Reply();
				}

				requests.Clear();

				var msg = new Loaded();
				msg.Success = success;
				msg.DLC = DLC;
				msg.Dispatch(DLC.Def.Name);
			}


			/// <summary>
			/// Only whether Download.done exists matters; its text is never read.
			/// </summary>
			void SetDownloadedMark(bool set)
			{
				var path = GetDownloadedFilePath();
				if (set)
				{
					FileEx.WriteAllText(path, "Done.");
					IOSDeviceEx.SetNoBackupFlag(path);
				}
				else
				{
					FileEx.Delete(path);
				}
			}
			bool GetDownloadedMark()
			{
				string path = GetDownloadedFilePath();
				return File.Exists(path);
			}


			string GetDownloadedFilePath()
			{
				return UnityPath.PlatformCombine(DLC.Def.Path, DOWNLOADED_FILENAME);
			}
			string GetListTimestampFilePath()
			{
				return UnityPath.PlatformCombine(DLC.Def.Path, LIST_TIMESTAMP_FILENAME);
			}
		}


		private const string DOWNLOADED_FILENAME = "Download.done";     // it is a flag whether any previous download is finished.
		private const string LIST_TIMESTAMP_FILENAME = "ListTimestamp.txt";     // Let List.txt not to download from web on subsequent times

		/// <summary>
		/// Relative to Application.persistentDataPath; every DLC gets a subfolder named after it
		/// here.
		/// </summary>
		public string BaseFolder = "DLC";
		/// <summary>
		/// Entries are added when loading starts and removed by LoadingFinished if loading fails,
		/// so this holds loading and loaded DLCs.
		/// </summary>
		public Dictionary<string, LoadedDLC> DLCs = new Dictionary<string, LoadedDLC>();

		private Dictionary<string, LoadingChore> loadings = new Dictionary<string, LoadingChore>();

		public string BasePath { get { return UnityPath.PlatformCombine(Application.persistentDataPath, BaseFolder); } }


		public DLCModule() {}

		public override void OnRegistered()
		{
		}

		public override void OnUnregistering()
		{
		}

		/// <summary>
		/// Returns true for any name present in DLCs, whatever its LoadState.
		/// </summary>
		[Handler]
		private bool Handler(IsLoadedQuery query)
		{
			var dlc = DLCs.GetOrDefault(query.DLCName);
			if (dlc != null)
			{
				query.DLC = dlc;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses HttpModule.LoadRequest without a cache path, so the server list is only read into
		/// memory and never written over the local List.txt.
		/// </summary>
		[RequestHandler]
		private IEnumerator RequestHandler(ProbeRequest req)
		{
			req.UpdatedFilesTotalSize = 0;
			req.UpdatedFiles = new List<DLCMetaFile.ContentFile>();
			req.UpToDateFiles = new List<DLCMetaFile.ContentFile>();

			var def = new DLCDef();
			def.Name = req.DLCName;
			def.Path = UnityPath.PlatformCombine(BasePath, req.DLCName);

			// download list
			var listReq = new HttpModule.LoadRequest();
			listReq.WebPath = UnityPath.WebCombine(req.SourceWebPath, "List.txt");
			yield return WaitFor.Reply(listReq);
			if (!listReq.Success)
				yield return Exit.ReplyResult(req, false);

			var serverMeta = DLCMetaFile.FromContent(def, listReq.UTF8StringData);
			if (serverMeta == null)
				yield return Exit.ReplyResult(req, false);

			var verifyReq = new VerifyRequest();
			verifyReq.DLCName = req.DLCName;
			verifyReq.CheckHash = false;
			// Hashes are not computed here. A file is up to date when its entry in the local
			// List.txt has the server's size and hash and the file on disk has that size.
			yield return WaitFor.Reply(verifyReq);

			// No local file
			if (!verifyReq.Success)
			{
				foreach (var e in serverMeta.Files)
				{
					req.UpdatedFilesTotalSize += e.Size;
					req.UpdatedFiles.Add(e);
				}

				yield return Exit.ReplyResult(req, true);
			}

			foreach (var e in serverMeta.Files)
			{
				var local = verifyReq.ValidFiles.FindByKey((f, k) => f.Path == k, e.Path);
				if (local == null || local.Size != e.Size || local.Hash != e.Hash)         // different file exists
				{
					req.UpdatedFiles.Add(e);
					req.UpdatedFilesTotalSize += e.Size;
				}
				else
				{
					req.UpToDateFiles.Add(e);
				}
			}

			req.ReplyResult(true);
		}

		/// <summary>
		/// Reads the local List.txt from the same folder LoadRequest uses and classifies each
		/// listed file, so a file missing from the list is never examined.
		/// </summary>
		[RequestHandler]
		private void RequestHandler(VerifyRequest req)
		{
			var def = new DLCDef();
			def.Name = req.DLCName;
			def.Path = UnityPath.PlatformCombine(BasePath, req.DLCName);

			var localMeta = DLCMetaFile.FromLocal(def);
			if (localMeta == null)
			{
				req.ReplyResult(false);
				return;
			}

			var md5 = System.Security.Cryptography.MD5.Create();
			req.ValidFiles = new List<DLCMetaFile.ContentFile>();
			req.InvalidFiles = new List<DLCMetaFile.ContentFile>();

			// A file is invalid if it is missing, has a different length, or fails the MD5 check
			// when CheckHash is set.
			foreach (var f in localMeta.Files)
			{
				bool valid = false;

				if (File.Exists(f.FullPath))
				{
					var fileInfo = new FileInfo(f.FullPath);
					if (f.Size == fileInfo.Length)
					{
						if (req.CheckHash)
						{
							var content = File.ReadAllBytes(f.FullPath);
							string localHash = md5.ComputeHash(content).ToHexString();
							valid = f.Hash == localHash;
						}
						else
						{
							valid = true;
						}
					}
				}

				if (valid)
					req.ValidFiles.Add(f);
				else
					req.InvalidFiles.Add(f);
			}

			req.ReplyResult(true);
		}


		/// <summary>
		/// Handles three cases in order. A chore for this name is running: join it if the source
		/// path matches, or fail at once if not. The DLC is already in DLCs: reply with it without
		/// any network check. Otherwise start a new load.
		/// </summary>
		[RequestHandler]
		private void RequestHandler(LoadRequest req)
		{
			var chore = loadings.GetOrDefault(req.DLCName);
			if (chore != null)
			{
				if (chore.DLC.SourceWebPath != req.SourceWebPath)
				{
					Debug.LogError("DLCModule.RequestHandler(LoadRequest): SourcePath is different: " + $"{req.DLCName} / {req.SourceWebPath} / {chore.DLC.SourceWebPath}");
					req.Success = false;
					req.Reply();
					return;
				}

				chore.AddRequest(req);
				return;
			}

			var loadedDLC = DLCs.GetOrDefault(req.DLCName);
			if (loadedDLC != null)
			{
				req.Success = true;
				req.DLC = loadedDLC;
				req.Reply();
				return;
			}

			var def = new DLCDef();
			def.Name = req.DLCName;
			def.Path = UnityPath.PlatformCombine(BasePath, req.DLCName);

			loadedDLC = new LoadedDLC();
			loadedDLC.Def = def;
			loadedDLC.Meta = new DLCMetaFile(def);
			loadedDLC.SourceWebPath = req.SourceWebPath;
			loadedDLC.State = LoadedDLC.LoadState.Loading;

			// Added before loading, so IsLoadedQuery can see it while loading; a duplicate Add
			// cannot happen because a running chore is checked first and failures remove the
			// entry.
			DLCs.Add(loadedDLC.Def.Name, loadedDLC);

			chore = new LoadingChore(loadedDLC, req);
			chore.OnFinished += LoadingFinished;
			loadings.Add(loadedDLC.Def.Name, chore);
			chore.Execute();
		}


		/// <summary>
		/// Removing a failed DLC from DLCs lets the next LoadRequest for the same name start a
		/// fresh load instead of getting the failed instance.
		/// </summary>
		private void LoadingFinished(Chore chore)
		{
			var loadingChore = chore as LoadingChore;
			if (!loadingChore.DLC.IsLoaded)
				DLCs.Remove(loadingChore.DLC.Def.Name);

			loadings.Remove(loadingChore.DLC.Def.Name);
		}
	}
}
