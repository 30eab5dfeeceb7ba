using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using SymeZo.Server;

namespace SymeZo
{
    /// <summary>
    /// The base of the gateway's HTTP request processors: the request's query parameters (names in lower case), the
    /// user its credentials name (the "login" and "password" query parameters, the password's hash as the server's
    /// URLs carry it, else HTTP Basic), the channel it asks for (the "channelid" parameter), the checks of the user's
    /// rights on it, and the answers a processor writes. While it runs, the request is one of the network server's
    /// active workers; Stop ends a long answer (a stream) at its next step.
    /// </summary>
    public abstract class HttpRequestProcessorBase : RequestProcessorBase
    {
        /// <summary>The boundary of the parts of the gateway's multipart answers.</summary>
        public const string Boundary = "myboundary";

        /// <summary>The content type of a multipart stream of pictures and sound (the mobile stream with "withcontenttype").</summary>
        public const string ContentType = "multipart/x-mixed-replace; boundary=" + Boundary;

        /// <summary>The video frames the mobile stream's archive playback reads ahead (the archive providers' default).</summary>
        public const int ArchiveKeyFramesOnly = FramesDefaults.DefaultFramesCount;

        private const string DateTimeFormat = "dd.MM.yyyy H:mm:ss";
        private const string DateTimeFormatWithMilliseconds = "dd.MM.yyyy H:mm:ss.fff";

        private readonly Guid _requestId = Guid.NewGuid();
        private readonly RequestValidator _requestValidator;
        private readonly IAuthorizator _authorizator;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private Dictionary<string, string> _parameters;
        private User _currentUser;
        private bool _isUserRead;
        private Guid _channelId;

        protected readonly RequestLogFile _logFile = new RequestLogFile();
        protected readonly MJpegParts _mJpeg = new MJpegParts();

        /// <summary>The request's answer is to end (the client is gone, or the gateway stops the request).</summary>
        protected volatile bool RequestIsAborted;
        protected volatile bool Finished;
        protected volatile bool _stoppped;

        /// <summary>Set by a processor whose work ends with this request (nothing of it is kept for the client's next one).</summary>
        protected bool IsProcessFinished;

        protected SecChannel SecChannel;

        protected HttpRequestProcessorBase(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
        {
            _requestValidator = requestValidator;
            _authorizator = authorizator;
            _channelsConfigReader = channelsConfigReader;
        }

        protected HttpListenerRequest Request => HttpRequestContext;
        protected HttpListenerRequest _request => HttpRequestContext;
        protected HttpListenerRequest CurrentRequest => HttpRequestContext;
        protected HttpListenerRequest _httpListenerContext => HttpRequestContext;

        protected HttpListenerResponse Response => HttpResponse;
        protected HttpListenerResponse _response => HttpResponse;
        protected HttpListenerResponse CurrentResponse => HttpResponse;
        protected HttpListenerResponse _httpListenerResponse => HttpResponse;

        /// <summary>The query's parameters by their names in lower case, unescaped.</summary>
        protected Dictionary<string, string> Parameters => _parameters ?? (_parameters = Common.ParseQuery(Request.Url.Query.TrimStart('?')));
        protected Dictionary<string, string> _requestParameters => Parameters;
        protected Dictionary<string, string> _queryParams => Parameters;
        protected Dictionary<string, string> _httpParams => Parameters;
        protected Dictionary<string, string> ParsedQueryParams => Parameters;
        protected Dictionary<string, string> RequestValues => Parameters;

        /// <summary>
        /// The query's credentials ("login", "password": the password's hash), else HTTP Basic's.
        /// </summary>
        public override AuthInfo GetAuthInfo()
        {
            string login;
            if (Parameters.TryGetValue("login", out login) && !string.IsNullOrEmpty(login))
            {
                string password;
                Parameters.TryGetValue("password", out password);
                return AuthInfo.CreateFromStrings(login, password ?? string.Empty);
            }
            return base.GetAuthInfo();
        }

        /// <summary>
        /// The configuration's user the credentials name; the super user (whom the configuration does not hold) as an
        /// administrator; null for credentials the authorizator does not know.
        /// </summary>
        protected User CurrentUser
        {
            get
            {
                if (_isUserRead)
                    return _currentUser;
                var authInfo = GetAuthInfo();
                if (authInfo != null)
                {
                    _currentUser = _authorizator.TryGetAuthenticatedUser(authInfo);
                    if (_currentUser == null && _authorizator.AuthenticateSuperUser(authInfo))
                        _currentUser = new User { Name = authInfo.UserName, PassHash = authInfo.Password, Group = new UserGroup { Name = authInfo.UserName, IsAdmin = true, CanReceiveSound = true, CanPTZ = true, CanManageRec = true } };
                }
                _isUserRead = true;
                return _currentUser;
            }
        }

        protected User User => CurrentUser;

        public Guid GetChannelId() => _channelId;
        protected Guid GetRequestedChannelId() => _channelId;
        protected Guid GetCamUid() => _channelId;
        protected Guid GetChannelUid() => _channelId;
        protected Guid ChannelFullGuid => _channelId;

        /// <summary>The channel the request's user watches (the HLS session's channel).</summary>
        protected Guid GetUserHost() => _channelId;

        /// <summary>Ends the request's answer at its next step.</summary>
        public virtual void Stop()
        {
            RequestIsAborted = true;
            Finished = true;
            _stoppped = true;
        }

        /// <summary>Answers the request while it is kept among the network server's active workers.</summary>
        public override void SendResponse()
        {
            NetworkServer.AllActiveWorkers[_requestId] = new RequestWorker(this, HttpResponse);
            CurrentUserContext.CurrentUser = CurrentUser;
            try
            {
                base.SendResponse();
            }
            finally
            {
                CurrentUserContext.CurrentUser = null;
                RequestWorker worker;
                NetworkServer.AllActiveWorkers.TryRemove(_requestId, out worker);
            }
        }

        protected override void SetResponseHeaders()
        {
            AfterConstruct();
        }

        /// <summary>Sets the answer's headers before the request is processed.</summary>
        protected virtual void AfterConstruct()
        {
        }

        protected bool ParseLogin()
        {
            if (CurrentUser != null)
                return true;
            WriteText(HttpStatusCode.Unauthorized, "text/plain", "Incorrect login or password");
            return false;
        }

        protected bool ParseLoginParametersFromCommandQuery() => ParseLogin();

        protected bool ParseBaseParams() => ParseLogin();

        /// <summary>The channel of the "channelid" parameter; a missing, unknown or disabled channel is answered 400.</summary>
        protected bool LoadChannelFromCommandOrSendError()
        {
            string value;
            if (!Parameters.TryGetValue("channelid", out value) || !Guid.TryParse(value, out _channelId))
            {
                RespondError("Parameter \"channelid\" is required");
                return false;
            }
            var config = _channelsConfigReader.FindChannelConfig(_channelId);
            SecChannel = config == null ? null : config.ChDef;
            if (SecChannel == null)
            {
                RespondError("Channel is not found");
                return false;
            }
            if (SecChannel.IsDisabled)
            {
                RespondError("Channel is disabled");
                return false;
            }
            return true;
        }

        protected bool ParseSessionId() => LoadChannelFromCommandOrSendError();

        protected bool ParseChannelGuid() => LoadChannelFromCommandOrSendError();

        protected bool ParseMandatoryChannel() => LoadChannelFromCommandOrSendError();

        protected bool BaseParseInputParameters() => ParseLogin() && LoadChannelFromCommandOrSendError();

        /// <summary>The user is known and may see the channel live or in its archive.</summary>
        protected bool LoadUserAndCheckAccessOrSendError()
        {
            if (!ParseLogin())
                return false;
            if (CurrentUser.IsAdministrator || _requestValidator.CanGetRtVideo(CurrentUser, _channelId, null)
                || _requestValidator.CanGetArchiveVideo(CurrentUser.Group, _channelId, null))
                return true;
            RespondError("Access denied");
            return false;
        }

        /// <summary>The gateway adds no plug-in's data to a raw stream: any plug-in name is taken.</summary>
        protected bool ParsePluginName() => true;

        protected bool CheckVideoAccess()
        {
            if (_requestValidator.CanGetRtVideo(CurrentUser, _channelId, null))
                return true;
            RespondError("Access denied");
            return false;
        }

        protected bool CheckArchiveAccess()
        {
            if (_requestValidator.CanGetArchiveVideo(CurrentUser.Group, _channelId, null))
                return true;
            RespondError("Access denied");
            return false;
        }

        /// <summary>A required time parameter ("dd.MM.yyyy H:mm:ss", with or without milliseconds; UTC).</summary>
        protected bool TryGetDateTimeParameter(string name, ref DateTime value)
        {
            string rawValue;
            if (!Parameters.TryGetValue(name, out rawValue) || !TryParseDateTime(rawValue, out value))
            {
                RespondError(string.Format("Parsing \"{0}\" parameter is failed", name));
                return false;
            }
            return true;
        }

        internal static bool TryParseDateTime(string text, out DateTime value)
        {
            const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            return DateTime.TryParseExact(text, DateTimeFormatWithMilliseconds, CultureInfo.InvariantCulture, styles, out value)
                || DateTime.TryParseExact(text, DateTimeFormat, CultureInfo.InvariantCulture, styles, out value);
        }

        protected void RespondError(string message)
        {
            WriteText(HttpStatusCode.BadRequest, "text/plain", message);
        }

        protected void RespondErrorAndLog(string message, string logMessage)
        {
            Log(logMessage);
            RespondError(message);
        }

        protected void WriteInResponseBadRequest(string message) => RespondError(message);

        protected void ResponseNoSuchChannel(string message)
        {
            WriteText(HttpStatusCode.NotFound, "text/plain", message);
        }

        /// <summary>A text answer in place of the one the request asked for.</summary>
        protected void WriteTextToBrowser(string message)
        {
            WriteText(HttpStatusCode.OK, "text/plain", message);
        }

        protected void Log(string message)
        {
            Logger.GetAppLogger().LogInfo(message);
        }

        protected void WriteToLog(string message) => Log(message);

        protected void LogError(string message)
        {
            Logger.GetAppLogger().LogError(message);
        }

        protected void LogException(Exception exception, string message)
        {
            Logger.GetAppLogger().LogException(exception, message);
        }

        /// <summary>The object as XML (UTF-8), or as JSON.</summary>
        protected static byte[] GetBytesFromObject(object value, bool asJson)
        {
            if (asJson)
                return Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            using (var stream = new MemoryStream())
            {
                new System.Xml.Serialization.XmlSerializer(value.GetType()).Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>The header of a part of a multipart answer.</summary>
        protected static byte[] GetInfoHeader(string contentType, int contentLength, DateTime time)
        {
            return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "--{0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nTimestamp: {3:o}\r\n\r\n", Boundary, contentType, contentLength, time));
        }

        /// <summary>An empty part: it keeps a stream's connection alive while there is nothing to send.</summary>
        protected static byte[] CreateKeepAliveBytes()
        {
            return GetInfoHeader("text/plain", 0, DateTime.UtcNow);
        }

        /// <summary>True (and the time taken anew) once timeoutMs have passed since lastTickCount.</summary>
        protected static bool CheckKeepAliveTimeoutPassed(ref int lastTickCount, double timeoutMs)
        {
            if (Math.Abs(Environment.TickCount - lastTickCount) < timeoutMs)
                return false;
            lastTickCount = Environment.TickCount;
            return true;
        }

        /// <summary>A part of HTML text (a message in a stream of parts).</summary>
        protected static byte[] GetMessageWithHtml(string message)
        {
            var html = Encoding.UTF8.GetBytes("<html><body>" + WebUtility.HtmlEncode(message) + "</body></html>");
            return Concat(GetInfoHeader("text/html", html.Length, DateTime.UtcNow), html);
        }

        /// <summary>A part of plain text in the mobile stream's parts.</summary>
        protected byte[] GetMJpegContentOfText(string message)
        {
            var messageBytes = Encoding.UTF8.GetBytes(message);
            return Concat(_mJpeg.GetBoundaryBuffer("text/plain", messageBytes.Length, DateTime.UtcNow), messageBytes);
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }

    /// <summary>The parts of the gateway's multipart streams.</summary>
    public class MJpegParts
    {
        public byte[] GetBoundaryBuffer(string contentType, int contentLength, DateTime timestamp)
        {
            return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "--{0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nTimestamp: {3:o}\r\n\r\n", HttpRequestProcessorBase.Boundary, contentType, contentLength, timestamp));
        }
    }

    /// <summary>A request's notes in the application log.</summary>
    public class RequestLogFile
    {
        public void AddToLog(string message) => Logger.GetAppLogger().LogInfo(message);

        public void AddWarningToLog(string message) => Logger.GetAppLogger().LogInfo(message);

        public void AddErrorToLog(string message) => Logger.GetAppLogger().LogError(message);

        public void AddExceptionToLog(Exception exception, string message) => Logger.GetAppLogger().LogException(exception, message);
    }

    /// <summary>The content types of the gateway's answers.</summary>
    public static class HttpContentTypes
    {
        /// <summary>A stream of parts of different types (events and keep-alives).</summary>
        public const string ComboContentType = HttpRequestProcessorBase.ContentType;
    }

    /// <summary>XML of the gateway's requests' bodies.</summary>
    public static class ServiceXmlSerializer
    {
        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
