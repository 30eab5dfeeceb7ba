using System.Collections.Generic;
using System.Collections.Specialized;

namespace Gardalor.ClientServer.RawProcessors.MotionFragments
{
	/// <summary>
	/// Writes the "motionfragments" answer: the fragments as JSON, or as JSONP when the request asks for it
	/// ("responsetype=jsonp" or a "callback", as the server's other raw answers decide, ResponseFormatter).
	/// </summary>
	internal class JsonMotionFragmentsSerializer
	{
		private readonly ResponseFormatter _formatter;

		private JsonMotionFragmentsSerializer(ResponseFormatter formatter)
		{
			_formatter = formatter;
		}

		/// <summary>The query decides the form; the raw query string and the cross-domain flag change nothing in JSON.</summary>
		public static JsonMotionFragmentsSerializer Create(Dictionary<string, string> query, NameValueCollection queryString, bool respondWithCrossDomain)
		{
			return new JsonMotionFragmentsSerializer(HttpRequestHelpers.IsJsonpRequest(query) ? new JsonpFormatter(query) : new JsonFormatter());
		}

		public string ContentType
		{
			get { return _formatter.ContentType; }
		}

		public string GetFragmentsString(List<MotionFragment> fragments)
		{
			return _formatter.Format(fragments);
		}
	}
}
