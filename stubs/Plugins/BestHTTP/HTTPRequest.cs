// Stand-in for Best HTTP (Tivadar Gyorgy): HTTPRequest hands the request on to System.Net.Http and calls Callback (and OnProgress) back on the main thread, from a hidden MonoBehaviour, when it finishes.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Head
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		internal static readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();
		private static HTTPRequestFinisher finisher;

		public OnRequestFinishedDelegate Callback;
		public OnDownloadProgressDelegate OnProgress;
		public bool DisableCache;
		public TimeSpan Timeout = TimeSpan.FromSeconds(60);

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType)
		{
			Uri = uri;
			MethodType = methodType;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest Send()
		{
			if (finisher == null)
			{
				var go = new GameObject("[BestHTTP]");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				finisher = go.AddComponent<HTTPRequestFinisher>();
			}
			Task.Run(Run);
			return this;
		}

		private async Task Run()
		{
			try
			{
				using (var message = new HttpRequestMessage(MethodType == HTTPMethods.Head ? HttpMethod.Head : HttpMethod.Get, Uri))
				using (var cancel = new CancellationTokenSource(Timeout))
				{
					if (DisableCache)
						message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
					using (var reply = await client.SendAsync(message, cancel.Token))
					{
						var data = await reply.Content.ReadAsByteArrayAsync(cancel.Token);
						Response = new HTTPResponse(reply, data);
					}
				}
			}
			catch (Exception e)
			{
				Exception = e;
			}
			finished.Enqueue(this);
		}

		internal void Finish()
		{
			// In this stub, progress is reported once at the end with the full length, whereas
			// Best HTTP reports it as the download proceeds.
			if (Response != null && OnProgress != null)
				OnProgress(this, Response.Data.Length, Response.Data.Length);
			if (Callback != null)
				Callback(this, Response);
		}
	}

	internal sealed class HTTPRequestFinisher : MonoBehaviour
	{
		private void Update()
		{
			HTTPRequest request;
			while (HTTPRequest.finished.TryDequeue(out request))
				request.Finish();
		}
	}
}
