/*
 * A shareable chore signal that sends a BestHTTP request as soon as it is constructed. It triggers
 * when the response callback arrives and keeps both the request and the response for the caller.
 */
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
	public class ChoreSignalHTTP : ChoreSignal
	{
		public HTTPRequest Request;
		public HTTPResponse Response;

		public ChoreSignalHTTP(HTTPRequest request)
		{
			IsSharable = true;
			Request = request;
			Request.Callback += this.Callback;
			Request.Send();
		}

		/// <summary>
		/// Returns false before the callback has run, because StatusCodeOK returns false for a null
		/// Response.
		/// </summary>
		public bool IsResultOK()
		{
			return Response.StatusCodeOK() && Request.Exception == null;
		}

		void Callback(HTTPRequest request, HTTPResponse response)
		{
			Request = request;
			Response = response;
			Request.Callback -= this.Callback;
			this.Trigger();
		}

		public override void Cancel()
		{
			Request.Callback -= this.Callback;
			base.Cancel();
		}
	}
}
