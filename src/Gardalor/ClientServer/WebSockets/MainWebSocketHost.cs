using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Gardalor.CloudProviding;
using Gardalor.Config;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// The server's web socket ("webapi" and MainWebSocketConnection's route, "/webapi/ws", as the clients'
    /// WebSocketConnectionInfo builds it): each client that connects gets its own MainWebSocketConnection over its
    /// own command processors (CommandProcessorRegistry, the processors ConnectionModule registers). It listens on the
    /// port DebugParams' WebSocketPort names (0: a free one), beside the HTTP port, whose listener takes no web sockets
    /// here; the client server (ClientServerMgr) starts and stops it with itself.
    /// </summary>
    public class MainWebSocketHost : IService, IDisposable
    {
        private readonly IServiceLocator _services;
        private readonly IMcLogger _logger = LoggerFactory.GetLogger("MainWebSocketHost");
        private WebSocketServerEndpoint _endpoint;

        public MainWebSocketHost(IServiceLocator services)
        {
            _services = services;
        }

        /// <summary>The port the web socket listens on (0 before Start).</summary>
        public int Port => _endpoint?.Port ?? 0;

        public void Start()
        {
            if (_endpoint != null)
                return;
            var route = typeof(MainWebSocketConnection).GetCustomAttribute<RoutePrefixAttribute>().Prefix;
            _endpoint = new WebSocketServerEndpoint(IPAddress.Any, DebugParams.Instance.DebugServerParams.WebSocketPort, "/webapi" + route, Serve);
            _endpoint.Start();
            _logger.LogInfo("Веб-сокет: порт " + Port);
        }

        public void Dispose()
        {
            _endpoint?.Dispose();
            _endpoint = null;
        }

        private Task Serve(IPluginContext context)
        {
            var connection = new MainWebSocketConnection(
                new CommandProcessorRegistry(_services.Resolve<ICommandProcessorsFactory>()),
                _services.Resolve<IAuthorizator>(),
                _services.Resolve<CommandResponseFactory>(),
                _services.Resolve<ICommonConfigController>(),
                _services.Resolve<ConnectionManager>(),
                _services.Resolve<IExternalBinaryFramesProvider>(),
                _services.Resolve<VideoServerProvider>());
            return connection.RunAsync(context);
        }
    }
}
