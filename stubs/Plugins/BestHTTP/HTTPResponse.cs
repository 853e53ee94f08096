// Stand-in for Best HTTP (Tivadar Gyorgy): HTTPResponse, the status, headers and body of a finished request.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

		internal HTTPResponse(HttpResponseMessage reply, byte[] data)
		{
			StatusCode = (int)reply.StatusCode;
			Data = data;
			// Keeps only each header's first value; Best HTTP keeps all of them, listed by
			// GetHeaderValues.
			foreach (var header in reply.Headers.Concat(reply.Content.Headers))
			{
				if (!headers.ContainsKey(header.Key))
					headers[header.Key] = header.Value.FirstOrDefault();
			}
		}

		public int StatusCode { get; private set; }
		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300 || StatusCode == 304;
		public byte[] Data { get; private set; }
		public string DataAsText => Encoding.UTF8.GetString(Data);

		public string GetFirstHeaderValue(string name)
		{
			string value;
			return headers.TryGetValue(name, out value) ? value : null;
		}
	}
}
