/*
 * Extension helpers that read BestHTTP response headers and status codes and return fallback
 * values when the response is null, plus a setter for a request's cache flag.
 */
using BestHTTP;
using System;
using UnityEngine;

namespace Melvezo
{
	public static class HTTPResponseExtMethod
	{
		public static DateTime GetLastModifiedUtc(this HTTPResponse response)
		{
			if (response == null)
			{
				return DateTime.MinValue;
			}

			var lastModifiedString = response.GetFirstHeaderValue("last-modified");
			if (lastModifiedString == null)
			{
				return DateTime.MinValue;
			}

			// DateTime.Parse throws on a header it cannot parse, and ToUniversalTime treats an
			// unspecified or local result as local time.
			var lastModified = DateTime.Parse(lastModifiedString);
			var utc = lastModified.ToUniversalTime();
			return utc;
		}

		public static long GetContentLength(this HTTPResponse response)
		{
			if (response == null)
			{
				return -1;
			}

			var contentLengthString = response.GetFirstHeaderValue("content-length");
			var contentLength = contentLengthString.ToLong(-1);
			return contentLength;
		}

		public static bool StatusCodeOK(this HTTPResponse response)
		{
			if (response == null)
			{
				return false;
			}

			int statusCode = response.StatusCode;
			// A 304 Not Modified response counts as success alongside 200, because it means the
			// cached content is still valid.
			bool retval = statusCode == 200 || statusCode == 304;
			return retval;
		}

		public static void SetDisableCache(this HTTPRequest request, bool value)
		{
			request.DisableCache = value;
		}
	}
}
