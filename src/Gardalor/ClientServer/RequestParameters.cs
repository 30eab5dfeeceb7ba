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
        /// <summary>The configuration's user the request's credentials name (null for the super user or without credentials).</summary>
        Gardalor.Config.User User { get; }
    }

    /// <summary>The user a request was authorised as (ClientServerMgr: the registered authorizator's user for its credentials).</summary>
    public class AuthorizedUserContext : IAuthorizationContext
    {
        public AuthorizedUserContext(Gardalor.Config.User user)
        {
            User = user;
        }

        public Gardalor.Config.User User { get; private set; }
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

        /// <summary>
        /// Whether the client connected from this server's local network (a loopback, private or link-local address);
        /// Wan for any other address and when no connection is known.
        /// </summary>
        /// <summary>The stream the processor's answer is written to.</summary>
        protected System.IO.Stream OutputStream
        {
            get { return _parameters == null ? null : _parameters.GetStream(); }
        }

        protected NetworkType NetworkType
        {
            get
            {
                var client = ClientData;
                System.Net.IPAddress address;
                if (client == null || !System.Net.IPAddress.TryParse(client.FromHost, out address))
                    return NetworkType.Wan;
                if (address.IsIPv4MappedToIPv6)
                    address = address.MapToIPv4();
                if (System.Net.IPAddress.IsLoopback(address) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal)
                    return NetworkType.Local;
                var b = address.GetAddressBytes();
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    return (b[0] & 0xFE) == 0xFC ? NetworkType.Local : NetworkType.Wan;
                var local = b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
                return local ? NetworkType.Local : NetworkType.Wan;
            }
        }

        /// <summary>The credentials of the request being answered.</summary>
        protected AuthInfo AuthInfo { get; private set; }

        /// <summary>The configuration's user the request is answered for (null when none was authorised).</summary>
        protected Gardalor.Config.User User
        {
            get
            {
                var context = _parameters == null ? null : _parameters.GetAuthorizationContext();
                return context == null ? null : context.User;
            }
        }

        protected ServerRequest GetRequestToProcess(ServerRequest received)
        {
            var request = _parameters == null || _parameters.Request == null ? received : _parameters.Request;
            AuthInfo = request.AuthInfo;
            return request;
        }
    }
}
