using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Xunit;

namespace Backend.Tests
{
    // The messenger bot plug-in (090) loaded by the running server (SingleServerConfigModule): its request router is
    // built by the server's container and answers the bot's "getserverinfo" with this server's info.
    [Collection("Environment.ExitCode")]
    public class Bot13Tests
    {
        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<ServerInfoResponse> Sent = new List<ServerInfoResponse>();
            public bool IsConnected { get { return true; } }
            public event Action IsConnectedChanged { add { } remove { } }
            public Task ConnectAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { lock (Sent) Sent.Add(serverSystemDesc); return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig configWithSystemToken) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        [Fact]
        public void RunningServerRoutesBotServerInfoRequest()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var router = Assert.IsType<MessengerRequestRouter>(run.Services.Resolve<IBotConnectionFactory>());
                var connector = new Connector();
                var request = new MessengerRequest { Type = RequestTypes.ServerInfoRequestType, RequestId = Guid.NewGuid() };

                var handler = router.OpenConnection("GetServerInfo", connector);
                Assert.True(handler.SendMessengerRequestAsync(request).Wait(30000));

                var response = Assert.Single(connector.Sent);
                Assert.Equal(request.RequestId, response.RequestId);
                Assert.Equal(run.Services.Resolve<ISingleServerConfigReader>().TryGetServerId(), response.ServerId);
                Assert.NotNull(response.ServerInfo);
                Assert.Throws<ArgumentOutOfRangeException>(() => router.OpenConnection("nosuchrequest", connector));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
