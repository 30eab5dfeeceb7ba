using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Client11Tests
    {
        // The client's channel event receiver against the running server: the info channels are opened to the
        // server's configuration (a channel bound to it), and the receiver reports the channel's info channel as
        // connected once the server answers it.
        [Fact]
        public void InfoChannelReceiverReportsTheServersInfoChannelConnected()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            InfoChannelReceiver receiver = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var config = reader.TryGetSingleServerConfig().Config.GetDeepCopy();
                var channelId = Guid.NewGuid();
                config.BindChannelToServer(channelId, reader.TryGetServerId());
                InfoChannel.Initialize("127.0.0.1", reader.GetPortSettings().GetHttpPort(), config);
                InfoChannel.EstablishInfoChannels(new AuthInfo { UserName = config.SuperUser, Password = config.SuperPass }, false);

                var events = new BlockingCollection<CoreEvent>();
                receiver = new InfoChannelReceiver(channelId);
                receiver.ChannelEventCame += (sender, e) => events.Add(e.ChEvent);
                receiver.StartReceiving();

                CoreEvent ev;
                bool connected = false;
                while (!connected && events.TryTake(out ev, 15000))
                {
                    Assert.Equal(channelId, ev.ChannelId);
                    var established = ev.RawEvent as EstablishedInfoChannelConnectionEvent;
                    connected = established != null && !established.IsJustStarted;
                }
                Assert.True(connected);
            }
            finally
            {
                if (receiver != null)
                    receiver.StopReceiving();
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
            // The client's archive sources of a channel (ArchiveSourceProvider, the connection service the intervals
        // service asks): on the channel's server its event archive and, within the client's start-up time, its
        // operational archive; on its reserving server the reserving archive (and its operational one). The intervals
        // service then asks the running server at those addresses, which gives none without a licence.
        [Fact]
        public void ArchiveSourcesOfAChannelAreItsServersArchivesAskedOfTheRunningServer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var config = new CommonConfig();
                var main = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                var reserve = new SecServer { Name = "reserve", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(main);
                config.AddServer(reserve);
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "door" };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = main.Id, ReservedServerId = reserve.Id };
                var provider = new ArchiveSourceProvider(null, new ChannelsConfigReader(new CommonConfigHolder(config)), null);
                var auth = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret"));

                var sources = provider.GetArchiveSources(channel.Id, auth);
                Assert.Equal(new[] { ArchiveTypes.MainArchive, ArchiveTypes.OPERATIONAL, ArchiveTypes.Reserve, ArchiveTypes.OPERATIONAL },
                    sources.Select(source => source.ArchiveKind).ToArray());
                Assert.Equal(main.GetServerUrls(Gardalor.Network.NetworkProtocol.Http), sources[0].Servers);
                Assert.Empty(provider.GetArchiveSources(Guid.NewGuid(), auth));

                NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", port, Gardalor.Network.NetworkProtocol.Http, auth, Guid.NewGuid()));
                var intervals = new ArchiveIntervalsService(provider).GetArchiveIntervalsAsync(new List<Guid> { channel.Id },
                    DateTime.Today.AddDays(-1), DateTime.Today).Result;
                Assert.Empty(intervals);
            }
            finally
            {
                NetworkProtocolProvider.SetClientInitArgs(null);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
