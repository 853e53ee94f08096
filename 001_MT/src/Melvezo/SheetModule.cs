/*
 * Sends an uncached GET for a GetTableListReq URL and replies with Success set only when a
 * response exists and reports success, logging the body text in that case.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

namespace Melvezo
{
	public class SheetModule : Module
	{
		/// <summary>
		/// Adds a Success reply field that every request nested in this module inherits.
		/// </summary>
		public class RequestBase : Melvezo.RequestBase
		{
			[Reply]
			public bool Success;
		}

		public class GetTableListReq : RequestBase
		{
			public string Url;

			[Reply]
			public List<string> TableNames;
		}

		public string DefaultUrl;

		public SheetModule()
		{
		}

		public override void OnRegistered()
		{
		}

		public override void Update()
		{
		}

		public override void OnUnregistering()
		{
		}

		[RequestHandler]
		private IEnumerator Handler(GetTableListReq req)
		{
			var webReq = MakeWebRequest(req.Url);
			yield return WaitFor.Http(webReq);

			req.Success = webReq.Response != null && webReq.Response.IsSuccess;
			if (req.Success)
			{
				Debug.Log(webReq.Response.DataAsText);
			}

			req.Reply();
		}

		private HTTPRequest MakeWebRequest(string url)
		{
			// DisableCache makes each call go to the server instead of BestHTTP's local cache.
			return new HTTPRequest(new Uri(url), HTTPMethods.Get) { DisableCache = true };
		}
	}
}
