using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network.WebSockets;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Videowall.Videowall;
using Xunit;

namespace Backend.Tests
{
    // The client's remote archive (065's client parts: archive sources, fragments, the frames receiver and the
    // intervals cache) against the running server's own request handling on 127.0.0.1, which gives no archive without a
    // licence.
    [Collection("Environment.ExitCode")]
    public class RemoteArchiveTests
    {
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

        private sealed class Taker : Gardalor.Archiving.FrameCallback
        {
            public readonly BlockingCollection<ArchiveFramesMessage> Messages = new BlockingCollection<ArchiveFramesMessage>();
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

            public void SendMessage(ArchiveFramesMessage message)
            {
                Messages.Add(message.GetCopy());
            }

            public void SetCompleted(bool completed)
            {
                if (completed)
                    Completed.Set();
            }

            public bool CanAcceptFrames()
            {
                return true;
            }
        }

        // The client's archive frames receiver (RemoteArchiveService, the client's ArchiveFramesReceiverFabric) against the
        // running server: the channel's archive sources are its server's archives (ArchiveSourceProvider), their
        // fragments are asked of the server, which gives none without a licence, so no archive is chosen and the
        // receiver ends the session with an end notice and completes; the fragments provider finds none.
        [Fact]
        public void RemoteArchiveReceiverEndsTheSessionWhenTheServerGivesNoArchive()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var config = new CommonConfig();
                var main = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(main);
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "gate" };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = main.Id };
                var fabric = new RemoteArchiveService(new ArchiveSourceProvider(null, new ChannelsConfigReader(new CommonConfigHolder(config)), null));
                var user = new User { Name = "root" };
                user.ApplyPassword(MD5Helper.MD5Hash("secret"));
                var session = Guid.NewGuid();
                var p = new ArchiveFramesReceiverParams(Guid.Empty, channel.Id, new FrameLink(channel.Id, DateTime.UtcNow.AddMinutes(-10)), null,
                    session, true, 1.0, false, false, false, false, SearchTypes.Nearest, false);
                var taker = new Taker();

                var receiver = fabric.GetFramesReceiver(p, taker, 10, user);
                receiver.Run();

                Assert.True(taker.Completed.Wait(30000));
                ArchiveFramesMessage end;
                Assert.True(taker.Messages.TryTake(out end));
                Assert.Equal(session, end.sessionId);
                Assert.Null(end.frame);
                Assert.False(taker.Messages.TryTake(out end));

                // The channel's recorded fragments (FragmentLoader, the fabric's fragments provider): asked of each
                // source on the running server, which gives none without a licence.
                var fragments = fabric.CreateFragmentsReceiver(user.GetAuthInfo()).GetOriginalFragments(channel.Id,
                    DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, 100, user.GetAuthInfo());
                Assert.Empty(fragments);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // Without a user given and with no user signed in on the client, no receiver is made.
        [Fact]
        public void RemoteArchiveServiceRefusesAReceiverWithoutASignedInUser()
        {
            var fabric = new RemoteArchiveService(new ArchiveSourceProvider(null, null, null));
            var p = new ArchiveFramesReceiverParams(Guid.Empty, Guid.NewGuid(), new FrameLink(Guid.NewGuid(), DateTime.UtcNow), null,
                Guid.NewGuid(), true, 1.0, false, false, false, false, SearchTypes.Nearest, false);
            NetworkProtocolProvider.CurrentUser = null;
            Assert.ThrowsAny<Exception>(() => fabric.GetFramesReceiver(p, new Taker(), 10));
        }

        [Fact]
        public void RemoteArchiveIntervalsFromAServerThatTellsNoInfoAreNone()
        {
            var app = new VideowallTests.App();
            var run = CameraServiceFactory.RunService<VideowallTests.RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", app.Port, Gardalor.Network.NetworkProtocol.Http,
                AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret")), Guid.NewGuid()));
            try
            {
                // The client's services as its module binds them: the registry with no address of its own falls back to
                // the server the client connected to; that server has no processor for ServerInfoRequest, so its info
                // comes back null and the intervals service asks for no intervals.
                var registry = (IServerUrlRegistry)Activator.CreateInstance(
                    typeof(IServerUrlRegistry).Assembly.GetType("ServerUrlsRegistry"), true);
                var service = new RemoteArchiveIntervalsService(new ArchiveIntervalsService(null), new ServerInfoReceiver(registry));
                var intervals = service.GetArchiveIntervalsAsync(new List<Guid> { Guid.NewGuid() },
                    DateTime.Today.AddDays(-1), DateTime.Today).Result;
                Assert.Empty(intervals);
            }
            finally
            {
                NetworkProtocolProvider.SetClientInitArgs(null);
                run.Stop();
            }
        }

        // Remote archive intervals: the client's cache of a channel's intervals keeps whole days, joins
        // what arrives later into what it holds, and keeps each channel apart.
        [Fact]
        public void ArchiveIntervalsArriveAsWholeDaysJoinedPerChannel()
        {
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            var day = new DateTime(2026, 3, 2);
            var store = new ChannelIntervalStore();

            store.AddIntervals(new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(day.AddHours(1), day.AddHours(2), first),
                new ArchiveDateTimeInterval(day.AddHours(20), day.AddDays(1).AddHours(3), first),
                new ArchiveDateTimeInterval(day.AddDays(5).AddHours(8), day.AddDays(5).AddHours(9), second),
            });
            store.AddIntervals(new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(day.AddDays(1).AddHours(12), day.AddDays(2).AddHours(1), first),
            });

            var intervals = store.AllIntervals;
            Assert.Equal(2, intervals.Count);
            Assert.Equal(new[] { day, day.AddDays(2), day.AddDays(5), day.AddDays(5) },
                new[] { intervals[0].StartArchiveDateTime, intervals[0].EndArchiveDateTime, intervals[1].StartArchiveDateTime, intervals[1].EndArchiveDateTime });
            Assert.Equal(new[] { first, second }, new[] { intervals[0].ChannelId, intervals[1].ChannelId });
        }

        // Intervals that arrive later and reach before or into what the cache holds are joined by day order, whatever
        // order the stored and new lists come in.
        [Fact]
        public void ArchiveIntervalsArrivingEarlierThanTheHeldOnesAreJoinedInDayOrder()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 3, 2);
            var store = new ChannelIntervalStore();

            store.AddIntervals(new List<ArchiveDateTimeInterval> { new ArchiveDateTimeInterval(day.AddDays(5), day.AddDays(6), channel) });
            store.AddIntervals(new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(day.AddDays(1), day.AddDays(2), channel),
                new ArchiveDateTimeInterval(day.AddDays(5).AddHours(12), day.AddDays(7), channel),
            });

            var intervals = store.AllIntervals;
            Assert.Equal(new[] { day.AddDays(1), day.AddDays(2), day.AddDays(5), day.AddDays(7) },
                intervals.SelectMany(i => new[] { i.StartArchiveDateTime, i.EndArchiveDateTime }));
        }
    }
}
