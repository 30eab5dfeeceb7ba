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

                // The rough fragments of each source (RoughFragmentLoader): the server refuses them without a licence, so
                // each source's group is empty and left to the detailed loading.
                var groups = new RoughFragmentLoader(provider).LoadFragments(new PlaybackParams(channel.Id, DateTime.UtcNow.AddHours(-1)), sources);
                Assert.Equal(sources.Count, groups.Count);
                Assert.All(groups, group => Assert.True(group.IsComplete && group.Fragments.Count == 0));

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
            // The archive chosen to play from (ArchiveFragmentUtils.CalculateDistances): the one whose fragments come
        // nearest the time, on a tie the one of lower rank; groups left to the detailed loading are not chosen.
        [Fact]
        public void NearestArchiveComesFirstAndATieGoesToTheLowerRank()
        {
            var time = new DateTime(2026, 12, 1, 10, 7, 0, DateTimeKind.Utc);
            Func<int, RemoteArchiveInfo> archive = rank => new RemoteArchiveInfo(new ServerUrls("http://127.0.0.1:" + (8080 + rank) + "/"), ArchiveTypes.MainArchive, null, rank, 30);
            Func<int, int, List<RecordFragment>> fragment = (from, to) => new List<RecordFragment>
                { new RecordFragment(time.Date.AddHours(10).AddMinutes(from), time.Date.AddHours(10).AddMinutes(to), FragmentTypes.Video) };
            var far = new ArchiveFragmentGroup(archive(1), fragment(0, 5), false);
            var nearHigh = new ArchiveFragmentGroup(archive(9), fragment(8, 9), false);
            var nearLow = new ArchiveFragmentGroup(archive(3), fragment(5, 6), false);
            var pending = new ArchiveFragmentGroup(archive(0), fragment(6, 8), true);

            var distances = ArchiveFragmentUtils.CalculateDistances(new[] { far, nearHigh, pending, nearLow }, time);
            Assert.Equal(new[] { nearLow.Archive, nearHigh.Archive, far.Archive }, distances.Select(pair => pair.Key).ToArray());
            Assert.Equal(new[] { 60.0, 60.0, 120.0 }, distances.Select(pair => pair.Value).ToArray());
        }
            private sealed class NoRtChannels : IRtChannelsController
        {
            public void AddRtChannel(Guid channelId) { }
            public void StartRtChannel(Guid channelId) { }
            public void StopRtChannel(Guid channelId) { }
            public void RemoveRtChannel(Guid channelId) { }
            public void RemoveAllRtChannels() { }
            public event Action<Guid> RtChannelStarted { add { } remove { } }
            public event Action<Guid> RtChannelRemoved { add { } remove { } }
        }

        // The client's system events channel as its subscription manager fills it: the selection it pushes to the
        // info channels is what its subscribers want.
        private sealed class SystemEventsChannel : ServerSystemEventsChannel
        {
            public SelectedItems<Guid> Selection { get { return SelectedItemsForAllSubscribers; } }
        }

        [System.Runtime.InteropServices.Guid("5B0D6B8E-2C53-4C4B-9E0A-1F7C11D0A001")]
        private sealed class DoorOpened : RawEvent { }

        [System.Runtime.InteropServices.Guid("5B0D6B8E-2C53-4C4B-9E0A-1F7C11D0A002")]
        private sealed class DoorClosed : RawEvent { }

        // A subscriber's new subscription replaces its old one; UnsubscribeAll leaves the channel wanting nothing.
        [Fact]
        public void SystemEventSubscriptionOfAnIdIsReplacedAndAllAreDropped()
        {
            var channel = new SystemEventsChannel();
            var manager = new SystemEventSubscriptionManager(new NoRtChannels(), channel);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            NewChannelEventEventHandler handler = (sender, e) => { };

            manager.SubscribeSystemEvent(first, typeof(DoorOpened), handler);
            manager.SubscribeSystemEvent(first, typeof(DoorClosed), handler);
            Assert.False(channel.Selection.Contains(typeof(DoorOpened).GUID));
            Assert.True(channel.Selection.Contains(typeof(DoorClosed).GUID));

            manager.SubscribeSystemEvent(second, handler);
            Assert.True(channel.Selection.All);
            manager.UnsubscribeSystemEvent(second);
            Assert.False(channel.Selection.All);

            manager.UnsubscribeAll();
            Assert.False(channel.Selection.Contains(typeof(DoorClosed).GUID));
        }
    }
}
