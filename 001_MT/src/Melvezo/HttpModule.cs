/*
 * Fetches web files with BestHTTP and avoids re-downloading when a HEAD request shows a local copy
 * is current. A copy is current when it has the same length and the server's Last-Modified time is
 * no later than the local write time plus a two-second margin. DownloadRequest writes the body to
 * a file and stamps it with the server time. LoadRequest returns the bytes in memory, can write a
 * cache copy and can fall back to it on failure. Progress from both chores goes to the caller's
 * callback and to one shared static DownloadProgress message.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;

namespace Melvezo
{
	public class HttpModule : Module
	{
		public class HeadRequest : RequestBase
		{
			public string WebPath;

			[Reply]
			public bool Success;

			[Reply]
			public long Size;

			[Reply]
			public DateTime LastModifiedUtc;

			public HeadRequest() { }
		}

		/// <summary>
		/// LocalPath is both the destination and, when LocalAsCache is true, the copy checked for
		/// freshness before downloading.
		/// </summary>
		public class DownloadRequest : RequestBase
		{
			public string WebPath;        // source
			public string LocalPath;      // destination
			public bool LocalAsCache = true;

			/// <summary>
			/// Applied only to the GET; the HEAD check uses BestHTTP's default timeout.
			/// </summary>
			public int TimeoutSecond = 60;

			public Action<DownloadRequest, long, long> OnProgress;

			[Reply]
			public LoadSource LoadSource;

			[Reply]
			public long Size;

			public bool Success		{ get { return LoadSource != LoadSource.None; } }
			public bool FromCache	{ get { return LoadSource == LoadSource.LatestCache || LoadSource == LoadSource.OfflineCache; } }

			public DownloadRequest() { }
		}

		/// <summary>
		/// Without FallbackToCache, a network failure replies None even when a cache file exists;
		/// WriteCache has effect only when LocalCachePath is set.
		/// </summary>
		public class LoadRequest : RequestBase
		{
			public string WebPath;
			public string LocalCachePath;
			public bool FallbackToCache;
			public bool WriteCache = true;

			public Action<LoadRequest, long, long> OnProgress;

			[Reply]
			public LoadSource LoadSource;

			[Reply]
			public DateTime TimestampUtc;

			[Reply]
			public byte[] Data;
			/// <summary>
			/// Decodes Data on every access, so it needs Data to be non-null at that moment.
			/// </summary>
			public string UTF8StringData	{ get { return System.Text.Encoding.UTF8.GetString(Data); } }
			public string ASCIIStringData	{ get { return System.Text.Encoding.ASCII.GetString(Data); } }

			public bool Success		{ get { return LoadSource != LoadSource.None; } }
			public bool FromCache	{ get { return LoadSource == LoadSource.LatestCache || LoadSource == LoadSource.OfflineCache; } }

			public LoadRequest() { }
		}

		public class DownloadProgress : MessageBase
		{
			public string WebPath;
			public long TotalSize;
			public long DownloadedSize;

			public DownloadProgress() { }
		}


		private class DownloadChore : ChoreBase
		{
			private DownloadRequest req;

			public DownloadChore(DownloadRequest req_)
			{
				req = req_;
			}

			/// <summary>
			/// A failed HEAD ends in None here, with no fallback to the existing local file.
			/// </summary>
			public override IEnumerator Start()
			{
				if (req.WebPath.IsNullOrEmpty() || req.LocalPath.IsNullOrEmpty())
				{
					Debug.LogError("HttpModule.Handler(DownloadRequest): Path Invalid! " + "WebPath: " + req.WebPath + " / " + "LocalPath:" + req.LocalPath);
					FinishDownloadRequest(LoadSource.None);
					yield break;
				}

				var uri = new Uri(req.WebPath);

				// Check if it has latest data
				var webTime = DateTime.MinValue;
				var cacheFileInfo = req.LocalAsCache ? FileInfoEx.Create(req.LocalPath) : null;
				if (cacheFileInfo != null)
				{
					var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
					headRequest.SetDisableCache(true);
					var headWait = WaitFor.Http(headRequest);
					yield return headWait;

					// Error
					if (!headWait.Response.StatusCodeOK() || headRequest.Exception != null)
					{
						FinishDownloadRequest(LoadSource.None);
						yield break;
					}

					webTime = headWait.Response.GetLastModifiedUtc();
					req.Size = headWait.Response.GetContentLength();
					// For example, a local file written at 10:00:00 with a server time of 10:00:01
					// is within the two-second margin and is kept.
					if (req.Size == cacheFileInfo.Length &&
						webTime <= cacheFileInfo.LastWriteTimeUtc + TimeSpan.FromSeconds(MARGIN_SECOND))
					{
						FinishDownloadRequest(LoadSource.LatestCache);
						yield break;
					}
				}

				// HTTP Request
				var getRequest = new HTTPRequest(uri, HTTPMethods.Get);
				getRequest.Timeout = TimeSpan.FromSeconds(req.TimeoutSecond);
				getRequest.SetDisableCache(true);
				getRequest.OnProgress = OnProgress;
				var getWait = WaitFor.Http(getRequest);
				yield return getWait;

				// Error
				if (!getWait.Response.StatusCodeOK() || getRequest.Exception != null)
				{
					FinishDownloadRequest(LoadSource.None);
					yield break;
				}

				req.Size = getWait.Response.Data.Length;
				FileEx.WriteAllBytes(req.LocalPath, getWait.Response.Data);
				webTime = getWait.Response.GetLastModifiedUtc();
				// Stamping the file with the server's Last-Modified lets the next freshness check
				// compare server time with server time; if stamping fails, the file keeps its
				// write time.
				try { File.SetLastWriteTimeUtc(req.LocalPath, webTime); }
				catch (Exception) { }
				FinishDownloadRequest(LoadSource.Web);
			}
			[System.Diagnostics.Conditional("SUF_DEBUG")]
			private void PrintErrorAtInvalidParameter(Exception e, DateTime webTime)
			{
				Debug.LogError("LocalPath: " + req.LocalPath + " / "+ "Time: " + webTime + " / " + "Exist: " + File.Exists(req.LocalPath));
				Debug.LogError("HttpModule.Handler(DownloadRequest): " + e.Message);
			}

			/// <summary>
			/// progressMsg is static and shared by every chore, so each dispatch overwrites the
			/// fields set by the one before; read them at dispatch time.
			/// </summary>
			void OnProgress(HTTPRequest originalRequest, long downloaded, long fileSize)
			{
				if (req.OnProgress != null)
					req.OnProgress(req, downloaded, fileSize);

				progressMsg.WebPath = originalRequest.Uri.AbsoluteUri;
				progressMsg.TotalSize = fileSize;
				progressMsg.DownloadedSize = downloaded;
				progressMsg.Dispatch();
			}

			void FinishDownloadRequest(LoadSource loadSource)
			{
				req.LoadSource = loadSource;
				req.Reply();
			}
		}


		private class LoadChore : ChoreBase
		{
			private LoadRequest req;

			public LoadChore(LoadRequest req_)
			{
				req = req_;
			}


			/// <summary>
			/// A HEAD check runs only if a cache file is found. Without one, or when the cache is
			/// stale, a GET fetches the data, and BestHTTP's own cache is left enabled for it.
			/// </summary>
			public override IEnumerator Start()
			{
				var uri = new Uri(req.WebPath);

				// Check if it has already latest data
				var cacheFileInfo = FileInfoEx.Create(req.LocalCachePath);
				if (cacheFileInfo != null)
				{
					// HEAD request
					var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
					headRequest.SetDisableCache(true);
					var headWait = WaitFor.Http(headRequest);
					yield return headWait;

					if (!headWait.IsResultOK())
					{
						FinishLoadRequest(LoadSource.None, cacheFileInfo);
						yield break;
					}

					long webSize = headWait.Response.GetContentLength();
					var webTime = headWait.Response.GetLastModifiedUtc();
					if (webSize == cacheFileInfo.Length &&
						webTime <= cacheFileInfo.LastWriteTimeUtc + TimeSpan.FromSeconds(MARGIN_SECOND))
					{
						req.Data = File.ReadAllBytes(req.LocalCachePath);
						req.TimestampUtc = cacheFileInfo.LastWriteTimeUtc;
						FinishLoadRequest(LoadSource.LatestCache, cacheFileInfo);
						yield break;
					}
				}

				// GET request
				var getRequest = new HTTPRequest(uri, HTTPMethods.Get);
				getRequest.SetDisableCache(false);
				getRequest.OnProgress = OnProgress;
				var getWait = WaitFor.Http(getRequest);
				yield return getWait;

				if (!getWait.IsResultOK())
				{
					FinishLoadRequest(LoadSource.None, cacheFileInfo);
					yield break;
				}

				req.Data = getWait.Response.Data;
				req.TimestampUtc = getWait.Response.GetLastModifiedUtc();

				if (req.WriteCache && !req.LocalCachePath.IsNullOrEmpty())
				{
					FileEx.WriteAllBytes(req.LocalCachePath, req.Data);
					// The write time is set to the server's Last-Modified so the next HEAD
					// comparison against the cache file lines up.
					FileEx.SetLastWriteTimeUtc(req.LocalCachePath, req.TimestampUtc);
				}

				FinishLoadRequest(LoadSource.Web, cacheFileInfo);
			}

			void OnProgress(HTTPRequest originalRequest, long downloaded, long fileSize)
			{
				if (req.OnProgress != null)
					req.OnProgress(req, downloaded, fileSize);

				progressMsg.WebPath = originalRequest.Uri.AbsoluteUri;
				progressMsg.TotalSize = fileSize;
				progressMsg.DownloadedSize = downloaded;
				progressMsg.Dispatch();
			}

			/// <summary>
			/// Falls back to the cache file only when loading failed, FallbackToCache is set and a
			/// cache file existed at the start. Data is nulled right after Reply, so it must be
			/// read before Reply returns.
			/// </summary>
			void FinishLoadRequest(LoadSource loadSource, FileInfo cacheFileInfo)
			{
				req.LoadSource = loadSource;
				if (loadSource == LoadSource.None && req.FallbackToCache && cacheFileInfo != null)
				{
					req.Data = File.ReadAllBytes(req.LocalCachePath);
					req.TimestampUtc = cacheFileInfo.LastWriteTimeUtc;
					req.LoadSource = LoadSource.OfflineCache;
				}

				req.Reply();
				req.Data = null;	// GC Helping
			}
		}


		/// <summary>
		/// Tolerance in seconds when comparing server Last-Modified with a local write time.
		/// </summary>
		private const int MARGIN_SECOND = 2;
		private static DownloadProgress progressMsg = new DownloadProgress();

		public HttpModule() { }

		public override void Update()
		{
			
		}

		public override void OnRegistered()
		{
			
		}

		public override void OnUnregistering()
		{
			
		}

		/// <summary>
		/// Each request gets its own chore; two requests for the same path run separately and may
		/// both download.
		/// </summary>
		[RequestHandler]
		private void RequestHandler(DownloadRequest req)
		{
			new DownloadChore(req).Execute();
		}

		[RequestHandler]
		private void RequestHandler(LoadRequest req)
		{
			new LoadChore(req).Execute();
		}

		/// <summary>
		/// An empty WebPath or a failed HEAD both reply Success false; Size and LastModifiedUtc are
		/// set only on success.
		/// </summary>
		[RequestHandler]
		private IEnumerator RequestHandler(HeadRequest req)
		{
			if (req.WebPath.IsNullOrEmpty())
			{
				Debug.LogError("HttpModule.Handler(): Path Invalid! " + "WebPath: " + req.WebPath);
				req.Success = false;
				req.Reply();
				yield break;
			}

			var uri = new Uri(req.WebPath);

			var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
			headRequest.SetDisableCache(true);
			var w = WaitFor.Http(headRequest);
			yield return w;

			// Error
			if (!w.Response.StatusCodeOK() || w.Request.Exception != null)
			{
				req.Success = false;
				req.Reply();
				yield break;
			}

			req.Success = true;
			req.Size = w.Response.GetContentLength();
			req.LastModifiedUtc = w.Response.GetLastModifiedUtc();
			req.Reply();
		}
	}
}
