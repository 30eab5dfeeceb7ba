using System.IO;

namespace Gardalor.ClientServer
{
    /// <summary>What a request processor is given beside the request itself (RequestParameters).</summary>
    public interface IRequestParameters
    {
    }

    /// <summary>Where a processor writes its answer to the client.</summary>
    public interface IResponseWriter
    {
    }

    /// <summary>How the client asked the request to be answered.</summary>
    public interface IRequestOptions
    {
    }

    /// <summary>Who the client's connection is authorised as.</summary>
    public interface IAuthorizationContext
    {
    }

    /// <summary>
    /// The client's connection, its stream and answer, the credentials and the request a processor is to answer,
    /// which may stand in place of the one received (a proxied request's ProxyServerStreamedRequest).
    /// </summary>
    public class RequestParameters : IRequestParameters
    {
        private readonly ClientConnection _clientData;
        private readonly Stream _stream;
        private readonly IResponseWriter _responseWriter;
        private readonly IRequestOptions _options;
        private readonly IAuthorizationContext _authorizationContext;

        public RequestParameters(ClientConnection clientData, Stream stream, IResponseWriter responseWriter,
            IRequestOptions options, IAuthorizationContext authorizationContext, AuthInfo authInfo, ServerRequest request)
        {
            _clientData = clientData;
            _stream = stream;
            _responseWriter = responseWriter;
            _options = options;
            _authorizationContext = authorizationContext;
            AuthInfo = authInfo;
            Request = request;
        }

        public AuthInfo AuthInfo { get; private set; }

        public ServerRequest Request { get; private set; }

        /// <summary>The user of the configuration the credentials are (null for the super user or unknown ones).</summary>
        public Gardalor.Config.User User { get; set; }

        public ClientConnection GetClientData()
        {
            return _clientData;
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public IResponseWriter GetResponseWriter()
        {
            return _responseWriter;
        }

        public IRequestOptions GetOptions()
        {
            return _options;
        }

        public IAuthorizationContext GetAuthorizationContext()
        {
            return _authorizationContext;
        }
    }

    /// <summary>
    /// A request processor's hold on the client it answers: the parameters set on it before it runs. When they
    /// carry a request, the processor answers that one in place of the one it is handed.
    /// </summary>
    public abstract class ChannelHandle
    {
        private RequestParameters _parameters;

        public void SetParameters(RequestParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>The connection of the client the request came from (null when no parameters were set).</summary>
        protected ClientConnection ClientData
        {
            get { return _parameters == null ? null : _parameters.GetClientData(); }
        }

        /// <summary>The user the request came from (null when no parameters were set or the user is not in the configuration).</summary>
        protected Gardalor.Config.User User
        {
            get { return _parameters == null ? null : _parameters.User; }
        }

        /// <summary>The credentials of the request being answered.</summary>
        protected AuthInfo AuthInfo { get; private set; }

        protected ServerRequest GetRequestToProcess(ServerRequest received)
        {
            var request = _parameters == null || _parameters.Request == null ? received : _parameters.Request;
            AuthInfo = request.AuthInfo;
            return request;
        }
    }
}
