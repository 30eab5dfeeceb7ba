using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Processor of one raw (HTTP) request: ClientServerMgr makes a new one for each request and calls
    /// SendResponse. By default the request is answered as a request with an address only: 200 and no body.
    /// A processor overrides ProcessRequest or Process, whichever its answer is built in.
    /// </summary>
    public class RequestProcessorBase
    {
        private HttpListenerContext _context;
        private IMcLogger _logger;

        internal void Initialize(HttpListenerContext context)
        {
            _context = context;
            Initialize();
        }

        /// <summary>Reads what the processor needs of the request once it is given; by default nothing.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>The reason the request is refused; when set, the base's answer is this error.</summary>
        protected string ErrorMessage { get; set; }

        protected HttpListenerRequest HttpRequestContext
        {
            get { return _context.Request; }
        }

        protected HttpListenerResponse HttpResponse
        {
            get { return _context.Response; }
        }

        /// <summary>
        /// The request's query parameters by name (names in any case).
        /// </summary>
        protected Dictionary<string, string> GetParameters()
        {
            var query = HttpRequestContext.QueryString;
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in query.AllKeys)
                if (name != null)
                    parameters[name] = query[name];
            return parameters;
        }

        /// <summary>The request's query parameters, as the authorised processors read them.</summary>
        protected Dictionary<string, string> QueryParameters
        {
            get { return GetParameters(); }
        }

        /// <summary>The credentials a channel's rights are checked for (the request's).</summary>
        protected AuthInfo ChannelAccessContext
        {
            get { return GetAuthInfo(); }
        }

        /// <summary>A request the processor refuses: 400 with the reason as JSON ("error_message").</summary>
        protected void SendError(string message)
        {
            WriteText(HttpStatusCode.BadRequest, "application/json", JsonHelper.Serialize(new ErrorResponse2 { Message = message }, true));
        }

        protected ProcessorHttpRequest GetRequest()
        {
            return new ProcessorHttpRequest(_context.Request);
        }

        protected ProcessorHttpResponse GetResponse()
        {
            return new ProcessorHttpResponse(_context.Response);
        }

        /// <summary>
        /// The request as the processors of the other form read it (its body through InStream).
        /// </summary>
        protected ProcessorHttpRequest responce()
        {
            return GetRequest();
        }

        /// <summary>
        /// The answer as the processors of the other form write it.
        /// </summary>
        protected ProcessorHttpResponse context()
        {
            return GetResponse();
        }

        /// <summary>
        /// The credentials the request comes with (HTTP Basic: the user's name and password hash); null without them.
        /// </summary>
        public virtual AuthInfo GetAuthInfo()
        {
            var authorization = HttpRequestContext.Headers["Authorization"];
            const string basic = "Basic ";
            if (authorization == null || !authorization.StartsWith(basic, StringComparison.OrdinalIgnoreCase))
                return null;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(basic.Length).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var separator = credentials.IndexOf(':');
            if (separator < 0)
                return null;
            return AuthInfo.CreateFromStrings(credentials.Substring(0, separator), credentials.Substring(separator + 1));
        }

        /// <summary>
        /// The headers every answer of the processor carries; a processor that answers other origins adds its own.
        /// </summary>
        protected virtual void WriteCorsHeaders()
        {
            AddStandardHeaders();
        }

        /// <summary>
        /// The server's answers are made for each request and are not to be cached.
        /// </summary>
        protected void AddStandardHeaders()
        {
            HttpResponse.AddHeader("Cache-Control", "no-cache, no-store");
        }

        protected IMcLogger LoggerInstance
        {
            get { return _logger ?? (_logger = LoggerFactory.GetLogger("ClientServer")); }
        }

        public virtual void SendResponse()
        {
            AssignQueryId();
            SetResponseHeaders();
            ProcessRequest();
        }

        /// <summary>Gives the request its number before it is answered (the processors that log their queries).</summary>
        protected virtual void AssignQueryId()
        {
        }

        /// <summary>Holds back the answer to a request with wrong credentials (RequestProcessor's anti-flood delay).</summary>
        protected void CheckAntiFloodWhenIncorrectLoginOrPassword()
        {
            System.Threading.Thread.Sleep(RequestProcessor<ServerRequest>.AntiFloodDelayMs);
        }

        /// <summary>
        /// Sets what a notification of the answer carries besides the answer; this server sends none, so nothing is set.
        /// </summary>
        protected void InitAdditionalParamsForResponseNotification()
        {
        }

        /// <summary>
        /// The headers a processor adds to its answer before it is processed; by default none.
        /// </summary>
        protected virtual void SetResponseHeaders()
        {
        }

        /// <summary>
        /// The request and its answer, as the processors that pass them on together read them.
        /// </summary>
        protected ProcessorHttpContext GetContext()
        {
            return new ProcessorHttpContext(_context);
        }

        /// <summary>The request and its answer, as a proxy passes them on.</summary>
        protected ProcessorHttpContext Context
        {
            get { return GetContext(); }
        }

        public virtual void ProcessRequest()
        {
            Process();
        }

        public virtual void Process()
        {
            if (ErrorMessage != null)
            {
                SendError(ErrorMessage);
                return;
            }
            DoEmptyRequestProcess();
        }

        /// <summary>The base's own work on the request (SilverlightRequestProcessor): Process.</summary>
        protected void DoWorkCore()
        {
            Process();
        }

        protected void DoEmptyRequestProcess()
        {
            HttpResponse.StatusCode = (int)HttpStatusCode.OK;
            HttpResponse.ContentLength64 = 0;
        }

        /// <summary>
        /// A request for a page the server does not have: answered 400 Bad Request with no body, as the other
        /// version of the web files' processor answers it (responseBadRequest).
        /// </summary>
        protected void SendDefaultPage()
        {
            HttpResponse.StatusCode = (int)HttpStatusCode.BadRequest;
            HttpResponse.ContentLength64 = 0;
        }

        protected void SendResponse(HttpStatusCode statusCode, string text)
        {
            WriteText(statusCode, "text/plain", text);
        }

        protected void WriteResponse(string html)
        {
            WriteText(HttpStatusCode.OK, "text/html", html);
        }

        /// <summary>A request the processor refuses: 400 with the reason as text.</summary>
        protected void SendBadRequest(string message)
        {
            SendResponse(HttpStatusCode.BadRequest, message);
        }

        /// <summary>A text of the server's answers in the server's language (the key when none is given).</summary>
        public static string GetLocalizedString(string text)
        {
            return global::Localization.LocalizationManager.Instance.Translate(text);
        }

        /// <summary>
        /// The header of a part of a data stream ("data": the parts of several channels in one answer), as the
        /// server's multipart streams write theirs (boundary "myboundary").
        /// </summary>
        public static byte[] GetHeaderDescriptionForDataExchange(string contentType, int contentLength, DateTime time)
        {
            return Encoding.ASCII.GetBytes(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "--myboundary\r\nContent-Type: {0}\r\nContent-Length: {1}\r\nTimestamp: {2:o}\r\nBinaryTimestamp: {3}\r\n\r\n",
                contentType, contentLength, time, time.ToBinary()));
        }

        /// <summary>
        /// The header of a frame of one query of a data stream: the part's header with whether it is archive or live
        /// video (DataType) and the query it answers (QueryId).
        /// </summary>
        public static byte[] GetHeaderForDataExchangeHttpInfo(string contentType, string dataType, int contentLength, DateTime time, Guid queryId)
        {
            return Encoding.ASCII.GetBytes(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "--myboundary\r\nContent-Type: {0}\r\nContent-Length: {1}\r\nTimestamp: {2:o}\r\nBinaryTimestamp: {3}\r\nDataType: {4}\r\nQueryId: {5}\r\n\r\n",
                contentType, contentLength, time, time.ToBinary(), dataType, queryId));
        }

        /// <summary>An empty part: it keeps a data stream's connection alive while there is nothing to send.</summary>
        protected byte[] GetFloatingDataResponseBufferInBytes()
        {
            return GetHeaderDescriptionForDataExchange("text/plain", 0, DateTime.UtcNow);
        }

        protected void WriteText(HttpStatusCode statusCode, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            HttpResponse.StatusCode = (int)statusCode;
            HttpResponse.ContentType = contentType + "; charset=utf-8";
            HttpResponse.ContentLength64 = bytes.Length;
            HttpResponse.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// The request a raw processor answers, as the processors read it.
    /// </summary>
    public class ProcessorHttpRequest : IncomingRequest
    {
        private readonly HttpListenerRequest _request;

        public ProcessorHttpRequest(HttpListenerRequest request)
        {
            _request = request;
        }

        public NameValueCollection GetHeaders()
        {
            return _request.Headers;
        }

        public string GetHttpMethod()
        {
            return _request.HttpMethod;
        }

        public string GetAbsolutePath()
        {
            return _request.Url.AbsolutePath;
        }

        public Uri GetUrl()
        {
            return _request.Url;
        }

        public string GetRawUrl()
        {
            return _request.RawUrl;
        }

        public string GetContentType()
        {
            return _request.ContentType;
        }

        public Stream GetInputStream()
        {
            return _request.InputStream;
        }

        public Stream InStream()
        {
            return _request.InputStream;
        }

        /// <summary>The request's query parameters (null for one not given).</summary>
        public NameValueCollection GetQueryParams()
        {
            return _request.QueryString;
        }
    }

    /// <summary>
    /// The answer a raw processor writes.
    /// </summary>
    public class ProcessorHttpResponse : IResponseSink
    {
        private readonly HttpListenerResponse _response;

        public ProcessorHttpResponse(HttpListenerResponse response)
        {
            _response = response;
        }

        public void SetContentType(string contentType)
        {
            _response.ContentType = contentType;
        }

        /// <summary>The answer's length ("motionfragments" sets it as a property).</summary>
        public long ContentLength
        {
            set { _response.ContentLength64 = value; }
        }

        public Stream OutputStream
        {
            get { return _response.OutputStream; }
        }

        public void AddHeader(string name, string value)
        {
            _response.AddHeader(name, value);
        }

        public void AppendHeader(string name, string value)
        {
            _response.AppendHeader(name, value);
        }

        public void SetSendChunked(bool sendChunked)
        {
            _response.SendChunked = sendChunked;
        }

        public void SetKeepAlive(bool keepAlive)
        {
            _response.KeepAlive = keepAlive;
        }

        public void SetContentEncoding(Encoding encoding)
        {
            _response.ContentEncoding = encoding;
        }

        public void SetContentLength64(long length)
        {
            _response.ContentLength64 = length;
        }

        public void SetContentLength(long length)
        {
            _response.ContentLength64 = length;
        }

        public void SetStatusCode(int statusCode)
        {
            _response.StatusCode = statusCode;
        }

        public Stream GetOutputStream()
        {
            return _response.OutputStream;
        }

        public void setResponceType(string contentType)
        {
            _response.ContentType = contentType;
        }

        public void setProtocolEncoding(Encoding encoding)
        {
            _response.ContentEncoding = encoding;
        }

        public void setResponceLength(long length)
        {
            _response.ContentLength64 = length;
        }

        public Stream OutStream()
        {
            return _response.OutputStream;
        }

        public void Close()
        {
            _response.Close();
        }

        /// <summary>
        /// Sends the client on to the address (302 Found).
        /// </summary>
        public void Redirect(string url)
        {
            _response.Redirect(url);
        }
    }

    /// <summary>
    /// A raw request with its answer.
    /// </summary>
    public class ProcessorHttpContext : IProxyContext
    {
        private readonly HttpListenerContext _context;

        public ProcessorHttpContext(HttpListenerContext context)
        {
            _context = context;
        }

        public ProcessorHttpRequest GetRequest()
        {
            return new ProcessorHttpRequest(_context.Request);
        }

        public ProcessorHttpResponse GetResponse()
        {
            return new ProcessorHttpResponse(_context.Response);
        }

        IncomingRequest IProxyContext.GetRequest()
        {
            return GetRequest();
        }

        IResponseSink IProxyContext.GetResponse()
        {
            return GetResponse();
        }
    }
}
