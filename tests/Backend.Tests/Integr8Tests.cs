using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MessengerBotIntegrationDTO;
using Xunit;

namespace Backend.Tests
{
    public class Integr8Tests
    {
        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<string> Calls = new List<string>();
            public readonly TaskCompletionSource<CommonConfig> Sent = new TaskCompletionSource<CommonConfig>();
            public bool IsConnected { get; private set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { Calls.Add("connect"); IsConnected = true; return Task.FromResult(0); }
            public Task DisconnectAsync() { Calls.Add("disconnect"); IsConnected = false; return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { Sent.TrySetResult(config); return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { Calls.Add("remove " + channelId); return Task.FromResult(0); }
        }

        private sealed class Monitor : ISessionControl
        {
            public readonly List<string> Calls = new List<string>();
            public void Open() { Calls.Add("open"); }
            public void Close() { Calls.Add("close"); }
        }

        // The bot service follows the settings of the running server: enabled, it connects, opens the channels'
        // monitoring and asks this server over Http for its storage id (only the storage's own server pushes the
        // configuration); a new token removes the old token's channel; disabled, it disconnects.
        [Fact]
        public void MessengerBotServiceFollowsTheBotServiceSettings()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var connector = new Connector();
                var monitor = new Monitor();
                var service = new MessengerBotService(monitor, connector, reader);
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                var account = new AccountCredential();

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = first, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect" }, connector.Calls);
                Assert.Equal(new[] { "open" }, monitor.Calls);
                Assert.True(service.IsBotServiceConnected);
                // This server's id is not the id of the storage it keeps (StorageInfo.StorageId), so it pushes no configuration.
                Assert.False(connector.Sent.Task.IsCompleted);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect", "remove " + first, "disconnect", "connect" }, connector.Calls);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, IsBotServiceIntegrationDisabled = true } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal("disconnect", connector.Calls[connector.Calls.Count - 1]);
                Assert.Equal(new[] { "open", "close", "open", "close" }, monitor.Calls);
                Assert.False(service.IsBotServiceConnected);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
            }
        }
    }
}
