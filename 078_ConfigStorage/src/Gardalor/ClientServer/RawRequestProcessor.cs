using System.Collections.Generic;
using System.Net;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A raw (HTTP) request's processor that sets its answer's headers first (ConfigureResponseHeaders) and then
	/// answers (ExecuteRequest): the request's query parameters by name, its address and what it accepts.
	/// </summary>
	public abstract class RawRequestProcessor : RequestProcessorBase
	{
		public override void Process()
		{
			ConfigureResponseHeaders();
			ExecuteRequest();
		}

		protected virtual void ConfigureResponseHeaders()
		{
			ApplyResponseSettings();
		}

		protected void ApplyResponseSettings()
		{
			WriteCorsHeaders();
		}

		public abstract void ExecuteRequest();

		protected Dictionary<string, string> GetQueryParameters()
		{
			return GetParameters();
		}

		protected new RawHttpRequest GetRequest()
		{
			return new RawHttpRequest(HttpRequestContext);
		}

		protected void SendResponse(HttpStatusCode statusCode, string text, string contentType)
		{
			WriteText(statusCode, contentType, text);
		}
	}

	public class RawHttpRequest : ProcessorHttpRequest
	{
		private readonly HttpListenerRequest _request;

		public RawHttpRequest(HttpListenerRequest request) : base(request)
		{
			_request = request;
		}

		public string GetRawUrl()
		{
			return _request.RawUrl;
		}

		/// <summary>The first type the request's Accept header names; null without one.</summary>
		public string GetAcceptType()
		{
			var types = _request.AcceptTypes;
			return types == null || types.Length == 0 ? null : types[0];
		}
	}
}
