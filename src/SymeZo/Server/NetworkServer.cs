using System;
using System.Collections.Concurrent;
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;

namespace SymeZo.Server
{
    /// <summary>
    /// The gateway's network server: a web session (AuthSession) on the gateway's port, served by the request locator
    /// registered with it; the requests being answered by the gateway's HTTP processors are kept in AllActiveWorkers
    /// while they run, so a configuration change can stop those of a changed channel.
    /// </summary>
    public class NetworkServer : AuthSession
    {
        /// <summary>The HTTP requests being answered, by request.</summary>
        public static readonly ConcurrentDictionary<Guid, RequestWorker> AllActiveWorkers = new ConcurrentDictionary<Guid, RequestWorker>();

        private object _protocolAdapter;

        public NetworkServer(int port, string name, IAuthorizator authorizator)
            : base(port, 0, name, authorizator as IAuthenticator)
        {
        }

        public void RegisterRequestProcessorLocator(AuthResult locator)
        {
            StoreAuthResult(locator);
        }

        /// <summary>The form of the application URLs the server answers for (MaGwAppUrlBuilder).</summary>
        public void RegisterProtocolAdapter(object protocolAdapter)
        {
            _protocolAdapter = protocolAdapter;
        }

        /// <summary>Starts serving the port; false when no locator was registered.</summary>
        public bool Start()
        {
            return IsOpen();
        }

        public void Stop()
        {
            Release();
        }
    }

    /// <summary>One HTTP request being answered: its processor, and the connection it is answered on.</summary>
    public class RequestWorker
    {
        private readonly object _processor;
        private readonly HttpListenerResponse _response;

        public RequestWorker(object processor, HttpListenerResponse response)
        {
            _processor = processor;
            _response = response;
        }

        public object GetProcessorObject()
        {
            return _processor;
        }

        /// <summary>Drops the request's connection, so a processor waiting on its client ends.</summary>
        public void Stop()
        {
            try
            {
                _response.Abort();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// The gateway's requests as the network server hands them on: served by the locator of the processors the
    /// gateway's modules registered (ClientServerMgr), started on the server's port.
    /// </summary>
    public class GatewayRequestProcessorsLocator : AuthResult
    {
        private readonly ClientServerMgr _requestProcessorsLocator;

        public GatewayRequestProcessorsLocator(ClientServerMgr requestProcessorsLocator)
        {
            _requestProcessorsLocator = requestProcessorsLocator;
        }

        public void Start(params string[] prefixes)
        {
            _requestProcessorsLocator.Start(prefixes);
        }

        public void Stop()
        {
            _requestProcessorsLocator.Stop();
        }
    }

    /// <summary>The address of the video server's application the gateway works for.</summary>
    public static class MaGwAppUrlBuilder
    {
        public static string BuildAppUrl(string ip, int port)
        {
            return new UriBuilder(Uri.UriSchemeHttp, ip, port).Uri.ToString();
        }

        /// <summary>The URL form the network server answers: the application's, as BuildAppUrl makes it.</summary>
        public static Func<string, int, string> CreateProtocolAdapter()
        {
            return BuildAppUrl;
        }
    }
}
