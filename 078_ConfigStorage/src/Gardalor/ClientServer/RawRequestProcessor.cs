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
			PrepareResponse();
		}

		/// <summary>The answer's headers under the name the plate events' export sets them by (PlateEventsExportProcessor).</summary>
		protected virtual void PrepareResponse()
		{
			ApplyResponseSettings();
		}

		protected void ApplyResponseSettings()
		{
			WriteCorsHeaders();
		}

		/// <summary>The answer; a processor that answers in ProcessRequest itself (the older ones) has none here.</summary>
		public virtual void ExecuteRequest()
		{
			Execute();
		}

		/// <summary>The answer under the name the plate events' export gives it (PlateEventsExportProcessor).</summary>
		public virtual void Execute()
		{
		}

		/// <summary>A refusal as text: 400 Bad Request unless another status is given (PlateEventsExportProcessor).</summary>
		protected void WriteError(string message)
		{
			WriteError(HttpStatusCode.BadRequest, message);
		}

		protected void WriteError(HttpStatusCode statusCode, string message)
		{
			SendResponse(statusCode, message);
		}

		/// <summary>The request and its answer under the names the older raw processors use (109's RawAllRequestProcessor).</summary>
		protected HttpListenerRequest _request
		{
			get { return HttpRequestContext; }
		}

		protected HttpListenerResponse _response
		{
			get { return HttpResponse; }
		}

		/// <summary>
		/// A time of the HTTP API's query ("dd.MM.yyyy H:mm:ss", UTC); false when there is none or it is not one.
		/// </summary>
		public static bool TryParseShortDateTimeString(string text, out System.DateTime value)
		{
			return System.DateTime.TryParseExact(text, "dd.MM.yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out value);
		}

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

		/// <summary>Answers with the status and the text; with close the answer ends here (090's processors).</summary>
		protected void Finish(HttpStatusCode statusCode, string text, bool close)
		{
			SendResponse(statusCode, text);
			if (close)
				HttpResponse.Close();
		}
	}

	public class RawHttpRequest : ProcessorHttpRequest
	{
		private readonly HttpListenerRequest _request;

		public RawHttpRequest(HttpListenerRequest request) : base(request)
		{
			_request = request;
		}

		public string GetPathAndQuery()
		{
			return _request.Url.PathAndQuery;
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
