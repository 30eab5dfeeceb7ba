using System.Collections.Generic;
using System.Net;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A raw (HTTP) request's processor that sets its answer's headers first (ConfigureResponseHeaders) and then
	/// answers (ExecuteRequest): the request's query parameters by name, its address and what it accepts.
	/// </summary>
	public abstract partial class RawRequestProcessor : RequestProcessorBase
	{
		private readonly IAuthorizator _authorizator;
		private User _currentUser;

		protected RawRequestProcessor()
		{
		}

		/// <summary>
		/// A channel's raw request (ChannelRequestProcessorBase): the request validator, the authorizator that names
		/// the request's user (CurrentUser) and the channels' configuration.
		/// </summary>
		protected RawRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
		{
			RequestValidator = requestValidator;
			_authorizator = authorizator;
			ChannelsConfigReader = channelsConfigReader;
		}

		protected RequestValidator RequestValidator { get; private set; }

		protected IChannelsConfigReader ChannelsConfigReader { get; private set; }

		/// <summary>The channel of the request, once ValidateChannel has found it.</summary>
		protected Gardalor.Config.SecChannel SecChannel { get; set; }

		/// <summary>The request's query parameters by name (ChannelRequestProcessorBase's name).</summary>
		protected Dictionary<string, string> RequestParameters
		{
			get { return GetQueryParameters(); }
		}

		/// <summary>The request and its answer, to pass them on to another server.</summary>
		protected ProcessorHttpContext RequestContext
		{
			get { return GetContext(); }
		}

		protected HttpListenerResponse Response
		{
			get { return HttpResponse; }
		}

		/// <summary>
		/// The configuration's user the request's credentials name; the super user, whom the configuration does not
		/// hold, as an administrator with every right.
		/// </summary>
		protected User CurrentUser
		{
			get
			{
				if (_currentUser == null && _authorizator != null)
				{
					var authInfo = GetAuthInfo();
					_currentUser = _authorizator.TryGetAuthenticatedUser(authInfo);
					if (_currentUser == null && _authorizator.AuthenticateSuperUser(authInfo))
						_currentUser = new User { Name = authInfo.UserName, PassHash = authInfo.Password, Group = new UserGroup { Name = authInfo.UserName, IsAdmin = true, CanPTZ = true, CanManageRec = true } };
				}
				return _currentUser;
			}
		}

		/// <summary>The channel the query names ("channelid"); Guid.Empty without one.</summary>
		protected System.Guid GetRequestedChannelId()
		{
			string rawChannelId;
			System.Guid channelId;
			return RequestParameters.TryGetValue("channelid", out rawChannelId) && System.Guid.TryParse(rawChannelId, out channelId) ? channelId : System.Guid.Empty;
		}

		protected System.Guid GetChannelId()
		{
			return GetRequestedChannelId();
		}

		/// <summary>Checks the request's channel; a refusal is answered by the check. By default every request passes.</summary>
		protected virtual bool ValidateChannel()
		{
			return true;
		}

		/// <summary>The answer as plain text (200), as the channel requests answer both their result and their refusals.</summary>
		protected void SendTextResponse(string text)
		{
			SendResponse(HttpStatusCode.OK, text, "text/plain");
		}

		/// <summary>A value as the answer's body: JSON, else XML (the channel requests' "responsetype").</summary>
		protected static byte[] Serialize(object value, bool json)
		{
			if (json)
				return System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value));
			using (var stream = new System.IO.MemoryStream())
			{
				new System.Xml.Serialization.XmlSerializer(value.GetType()).Serialize(stream, value);
				return stream.ToArray();
			}
		}

		/// <summary>Headers that keep the answer out of caches; set before the request is processed. By default none.</summary>
		protected virtual void SetNoCacheHeaders()
		{
		}

		/// <summary>The headers that let pages of other origins read the answer; set before the request is processed. By default none.</summary>
		protected virtual void SetCorsHeaders()
		{
		}

		protected override void SetResponseHeaders()
		{
			base.SetResponseHeaders();
			SetNoCacheHeaders();
			SetCorsHeaders();
		}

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
