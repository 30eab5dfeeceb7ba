using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The server's raw (HTTP) requests: listens on the given prefixes and hands each request to a new processor
    /// of the request processors the modules registered, chosen by the first segment of the request's path
    /// (its RawRequestProcessorRegInfo.RequestName). A processor's constructor parameters are the server's
    /// services. An unknown request is answered 404.
    /// A binary request (a ServerRequest, BinarySerializer's bytes POSTed to the root path) goes to a new processor
    /// of those registered with RequestProcessorRegInfo whose request type it is; the answer's body is the
    /// processor's objects serialized one after another, or, with status 500, the exception it ended in.
    /// </summary>
    public class ClientServerMgr : IDisposable, AuthResult, IRequestProcessorLocator, IWorkerObserver
    {
        private readonly Dictionary<string, RawRequestProcessorRegInfoAttribute> _rawProcessors =
            new Dictionary<string, RawRequestProcessorRegInfoAttribute>(StringComparer.OrdinalIgnoreCase);
        private readonly IMcLogger _logger = LoggerFactory.GetLogger("ClientServer");
        private readonly Dictionary<Type, Type> _requestProcessors = new Dictionary<Type, Type>();
        private HttpListener _listener;
        private readonly IServiceLocator _services;
        private Thread _listenThread;
        private IRequestProcessorLocator _answering;
        private Gardalor.ClientServer.WebSockets.MainWebSocketHost _webSocketHost;

        /// <summary>
        /// The outermost locator a web session is starting (AuthSession.IsOpen), set while it starts: the manager it
        /// starts beneath (a plug-in's ProxyAwareRequestProcessor over this one) answers binary requests through it.
        /// </summary>
        [ThreadStatic]
        internal static AuthResult StartingOver;

        public ClientServerMgr(ProcessorRegistry processors, IServiceLocator services)
        {
            _services = services;
            foreach (var type in processors.ProcessorTypes)
            {
                foreach (RawRequestProcessorRegInfoAttribute regInfo in type
                    .GetCustomAttributes(typeof(RawRequestProcessorRegInfoAttribute), false))
                    _rawProcessors[regInfo.RequestName ?? string.Empty] = regInfo;
                var requestType = GetRequestType(type);
                if (requestType != null && !type.IsAbstract)
                    _requestProcessors[requestType] = type;
            }
        }

        public void Start(params string[] prefixes)
        {
            _answering = StartingOver as IRequestProcessorLocator ?? this;
            _listener = new HttpListener();
            foreach (var prefix in prefixes)
                _listener.Prefixes.Add(prefix);
            _listener.Start();
            _listenThread = new Thread(Listen) { IsBackground = true, Name = "ClientServerMgr" };
            _listenThread.Start();
            _webSocketHost = _services?.TryResolve<Gardalor.ClientServer.WebSockets.MainWebSocketHost>();
            _webSocketHost?.Start();
            _logger.LogInfo("Приём запросов: " + string.Join(", ", prefixes));
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener != null)
                listener.Close();
            var webSocketHost = _webSocketHost;
            _webSocketHost = null;
            webSocketHost?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => ProcessRawRequest((HttpListenerContext)state), context);
            }
        }

        private void ProcessRawRequest(HttpListenerContext context)
        {
            try
            {
                var requestName = context.Request.Url.AbsolutePath.Trim('/').Split('/')[0];
                if (requestName.Length == 0 && context.Request.HttpMethod == "POST")
                {
                    ProcessServerRequest(context);
                    return;
                }
                RawRequestProcessorRegInfoAttribute regInfo;
                if (!_rawProcessors.TryGetValue(requestName, out regInfo))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }
                var processor = CreateProcessor(regInfo.RequestProcessorType);
                processor.Initialize(context);
                // A request that needs an authorised user is answered only for credentials the authorizator knows
                // (HTTP Basic); the licence is not joined to raw requests yet, so a request that needs it is refused.
                if (regInfo.NeedAuth && !IsAuthorized(processor.GetAuthInfo()))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    // The scheme the credentials are taken in (a player or browser asks its user for them).
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + requestName + "\"");
                    return;
                }
                if (regInfo.NeedLicense)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    return;
                }
                processor.SendResponse();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Ошибка при обработке запроса " + context.Request.RawUrl);
                try
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                    // The answer has been started already.
                }
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static Type GetRequestType(Type processorType)
        {
            for (var type = processorType; type != null; type = type.BaseType)
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(RequestProcessor<>)
                        || type.GetGenericTypeDefinition() == typeof(StreamedRequestProcessor<,>)))
                    return type.GetGenericArguments()[0];
            return null;
        }

        private void ProcessServerRequest(HttpListenerContext context)
        {
            var query = context.Request.QueryString.AllKeys.Where(k => k != null)
                .ToDictionary(k => k, k => context.Request.QueryString[k]);
            AnswerServerRequest(context.Request.InputStream, context.Response.OutputStream, context.Request.RemoteEndPoint,
                query, status => context.Response.StatusCode = status, contentType => context.Response.ContentType = contentType);
        }

        /// <summary>
        /// A binary request read from the input answered on the output (an HTTP request's, or a network worker's: a
        /// peer's over the cloud's peer link, 047's PeerServerService); the status and content type go to the setters
        /// before the answer's bytes.
        /// </summary>
        public void AnswerServerRequest(System.IO.Stream input, System.IO.Stream output, IPEndPoint remoteEndPoint,
            IReadOnlyDictionary<string, string> query, Action<int> setStatusCode, Action<string> setContentType)
        {
            var request = (ServerRequest)BinarySerializer.DeserializeSafe(ReadAll(input));
            Type processorType;
            if (!_requestProcessors.TryGetValue(request.GetType(), out processorType))
            {
                setStatusCode((int)HttpStatusCode.NotFound);
                return;
            }
            var regInfo = (RequestProcessorRegInfoAttribute)processorType
                .GetCustomAttributes(typeof(RequestProcessorRegInfoAttribute), true).FirstOrDefault();
            // A request whose processor needs an authorised user is answered only when the server's authorizator
            // knows the request's credentials (a user of the configuration, or the super user, whom the
            // configuration does not hold); wrong credentials hold the answer back
            // (RequestProcessor<T>.AntiFloodDelayMs). The licence is not joined to requests yet: a request whose
            // processor needs it is refused.
            if (regInfo == null)
            {
                setStatusCode((int)HttpStatusCode.Unauthorized);
                return;
            }
            if (regInfo.NeedAuth && !IsAuthorized(request.AuthInfo))
            {
                setStatusCode((int)HttpStatusCode.Unauthorized);
                return;
            }
            if (regInfo.NeedLicense)
            {
                setStatusCode((int)HttpStatusCode.Forbidden);
                return;
            }
            IList<object> answer;
            try
            {
                // The parameters carry the client (where it connects from, its id and type from the query) and its
                // answer stream. A locator that hands a request not to be passed on to its own processor (the proxying
                // locator) sets no parameters on it: they are set here.
                var client = ClientFactory.CreateClient(remoteEndPoint, 0, query);
                // An authorised request's client is the user its credentials name.
                if (regInfo.NeedAuth)
                    client.UserName = request.AuthInfo.UserName;
                var parameters = new RequestParameters(client, output, null, null,
                    new AuthorizedUserContext(regInfo.NeedAuth ? GetAuthorizedUser(request.AuthInfo) : null), request.AuthInfo, null);
                var processor = _answering.ProcessRequest(request, parameters);
                if (processor == null)
                {
                    setStatusCode((int)HttpStatusCode.NotFound);
                    return;
                }
                if (!request.IsProxy && processor is ChannelHandle)
                    ((ChannelHandle)processor).SetParameters(parameters);
                // Set before the processor runs: a streamed answer (InfoChannelRequestProcessor) writes to the output
                // itself, and the headers go with its first bytes.
                setContentType("application/octet-stream");
                answer = processor.Process(request);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Ошибка при обработке запроса " + request.GetType().Name);
                setStatusCode((int)HttpStatusCode.InternalServerError);
                BinarySerializer.Serialize(output, ex);
                return;
            }
            // A null answer is sent as none (the client's ServerExecutor.Execute reads no object as null).
            foreach (var item in answer.Where(i => i != null))
            {
                var serialized = item as SerializedResponseData;
                if (serialized != null)
                    output.Write(serialized.Bytes, 0, serialized.Bytes.Length);
                else
                    BinarySerializer.Serialize(output, item);
            }
        }

        public IServerRequestProcessor ProcessRequestDirect<T>(T request) where T : ServerRequest
        {
            Type processorType;
            if (!_requestProcessors.TryGetValue(request.GetType(), out processorType))
                return null;
            return (IServerRequestProcessor)CreateInstance(processorType);
        }

        public IServerRequestProcessor ProcessRequest<T>(T request, IRequestParameters parameters) where T : ServerRequest
        {
            var processor = ProcessRequestDirect(request);
            var handle = processor as ChannelHandle;
            if (handle != null)
                handle.SetParameters(parameters as RequestParameters);
            return processor;
        }

        /// <summary>The configuration's user the credentials of an authorised request name, as the registered authorizator knows him.</summary>
        private Gardalor.Config.User GetAuthorizedUser(AuthInfo authInfo)
        {
            var authorizator = _services.TryResolve<Gardalor.Config.IAuthorizator>();
            return authorizator == null || authInfo == null ? null : authorizator.TryGetAuthenticatedUser(authInfo);
        }

        private bool IsAuthorized(AuthInfo authInfo)
        {
            var authorizator = _services.TryResolve<Gardalor.Config.IAuthorizator>();
            if (authorizator == null || authInfo == null
                || (authorizator.TryGetAuthenticatedUser(authInfo) == null && !authorizator.AuthenticateSuperUser(authInfo)))
            {
                if (authorizator != null)
                    Thread.Sleep(RequestProcessor<ServerRequest>.AntiFloodDelayMs);
                return false;
            }
            return true;
        }

        private static byte[] ReadAll(System.IO.Stream stream)
        {
            using (var bytes = new System.IO.MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private RequestProcessorBase CreateProcessor(Type processorType)
        {
            return (RequestProcessorBase)CreateInstance(processorType);
        }

        private object CreateInstance(Type processorType)
        {
            var constructor = processorType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length).First();
            var resolve = typeof(IServiceLocator).GetMethod("Resolve");
            var arguments = constructor.GetParameters()
                .Select(p => resolve.MakeGenericMethod(p.ParameterType).Invoke(_services, null)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
