using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Xunit;

namespace Backend.Tests
{
    // The web-socket commands as the ConnectionModule registers them (Mono's listener takes no web sockets, so
    // the command goes through the dispatcher as the connection calls it): a client's keep-alive reaches the
    // KeepAliveCommandProcessor through the command processors' registry and is acknowledged with its request id.
    [Collection("Environment.ExitCode")]
    public class WebSocketCommandsTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            // The clients connected (ClientConnectionsService, which the keep-alive tells the client's user) read
            // this server's id from its single-server configuration, registered as SingleServerConfigModule does.
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(SingleServerConfigModule.CreateSingleServerModifier(true));
            }
        }

        private sealed class App : IChannelEvents
        {
            public IServiceLocator Locator;
            public void Construct(IServiceLocator serviceLocator) { Locator = serviceLocator; }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { }
        }

        private sealed class Connection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("root", ""); }
            public Task SendResponseAsync(CommandResponse response) { Sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }
        }

        [Fact]
        public void AKeepAliveCommandIsAcknowledgedWithItsRequestId()
        {
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var connection = new Connection();
            var requestId = Guid.NewGuid();
            try
            {
                var processors = app.Locator.Resolve<ICommandProcessor>();
                try
                {
                    processors.ProcessCommand(CommandType.KeepAlive, connection)
                        .ProcessCommandAsync("{\"requestId\":\"" + requestId + "\",\"commandType\":3}").Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
            }
            finally
            {
                run.Stop();
            }

            var ack = Assert.Single(connection.Sent);
            Assert.Equal(requestId, ack.RequestId);
            Assert.Equal(CommandType.KeepAlive, ack.CommandType);
            Assert.Equal(MessageCode.Ack, ack.MessageCode);
        }
    }
}
