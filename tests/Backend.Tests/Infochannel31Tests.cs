using System;
using System.Collections.Concurrent;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part infochannel31: the info channel's server side (InfoChannelRequestProcessor) answering the built client
    // (065's InfoChannel) through the running server's modules (ConnectionModule, ConfigStorageModule).
    [Collection("Environment.ExitCode")]
    public class Infochannel31Tests
    {
        private static CommonConfig Config;
        private static IVideoServerBehaviour Channels;

        private sealed class OneChannel : IVideoServerBehaviour
        {
            public RealTimeCameraChannel Channel;
            public RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo) =>
                Channel.ChannelId == channelId ? Channel : null;
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<IVideoServerBehaviour>(Channels);
            }
        }

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        // A channel's event put into its event queues (as its event receiver does) reaches the client's info channel
        // that subscribed to the channel.
        [Fact]
        public void ChannelEventReachesTheInfoChannelClient()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = secChannel.Id, ChDef = secChannel };
            channel.StartEventsProcessing();
            Channels = new OneChannel { Channel = channel };

            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url + "/"), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var infoChannel = new InfoChannel(url, AuthInfo.CreateFromStrings("admin", passHash), false);
            var channelEvents = new BlockingCollection<CoreEvent>();
            infoChannel.ChannelEventCame += (sender, e) => channelEvents.Add(e.ChEvent);
            try
            {
                infoChannel.SubscribeChannelEvents(new ChannelEventSubscription(channel.ChannelId, ChannelEventTypes.All));
                var capabilities = new PtzCapabilities { MoveToSupports = true };
                CoreEvent received = null;
                // The event is put in again until the channel is open and subscribed (bounded: 15 s).
                for (int i = 0; i < 75 && received == null; i++)
                {
                    channel.DistributeSystemEvent(CoreEvent.CreateChannelEvent(channel.ChannelId, new PtzCapabilitiesEvent(capabilities), null, EventCategories.None));
                    channelEvents.TryTake(out received, 200);
                }
                Assert.True(received != null, "no channel event reached the info channel");
                Assert.True(infoChannel.IsConnected);
                Assert.Equal(channel.ChannelId, received.ChannelId);
                Assert.True(((PtzCapabilitiesEvent)received.RawEvent).Capabilities.MoveToSupports);
            }
            finally
            {
                infoChannel.StopReading(true);
                run.Terminator.Terminate(0, "test");
                run.Stop();
                Channels = null;
            }
        }
    }
}
