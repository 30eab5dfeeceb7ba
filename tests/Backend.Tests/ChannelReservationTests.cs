using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonTools.DataQueue;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Channel reservation: the reservation watch (ServerAvailabilityReceiver) polls a server whose channels this server
    // reserves with ServerIsAvailableRequest (a stand-in on 127.0.0.1) and, when it does not answer, tells this server
    // to take its reserved channels over; the primary servers' failure count, the reserve registry
    // (ReservedChannelsManager) and the reserving service (ReservingService) with its cap.
    [Collection("Timing")]
    public class ChannelReservationTests
    {
        private sealed class OwnId : ISingleServerConfigReader
        {
            private readonly Guid _id;
            public OwnId(Guid id) { _id = id; }
            public SingleServerConfig TryGetSingleServerConfig() { return null; }
            public Guid TryGetServerId() { return _id; }
        }

        // No store can be reached: the configuration comes from the local backup.
        private sealed class NoStore : IStorageService
        {
            public event Action AttachmentChanged { add { } remove { } }
            public bool IsStorageAvailable() => false;
            public StorageInfo GetStorageInfo() => StorageInfo.Empty;
            public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo) { }
            public IServerConfigClient LoadStorageSettings() { throw new WebException("no store"); }
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo) { throw new WebException("no store"); }
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls) { throw new WebException("no store"); }
        }

        private sealed class Backup : IConfigStorageService
        {
            private readonly CommonConfig _config;
            public Backup(CommonConfig config) { _config = config; }
            public CommonConfig GetConfig() => _config;
            public void SaveConfig(CommonConfig config) { }
            public void SaveVideowallConfig(VideowallConfig config) { }
            public void SaveServerBytes(string path, byte[] data) { }
            public CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId) => null;
            public VideowallConfig GetVideowallConfig() => null;
            public byte[] GetServerFile(Guid serverId) => null;
            public void MakeBackup(CommonConfig newConfig) { }
        }

        private sealed class Listener : IConfigChangeListener
        {
            public readonly BlockingCollection<Guid> ReservingStarted = new BlockingCollection<Guid>();
            public void NotifyServerRemoved(Guid serverId) { ReservingStarted.Add(serverId); }
            public void NotifyServerAttached(Guid serverId) { }
            public void NotifyAvailabilityChanged(AvailabilityStatus status) { }
            public void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig) { }
            public ServerStates GetServerState() { return ServerStates.Started; }
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        // Answers every ServerIsAvailableRequest as the watched server would, until stopped.
        private static HttpListener Answer(int port, Guid serverId)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                        var request = BinarySerializer.Deserialize5(context.Request.InputStream);
                        var answer = BinarySerializer.Serialize(request is ServerIsAvailableRequest ? new ServerIsAvailableInfo { ServerId = serverId } : null);
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return; // closed by the test while answering
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ReservedChannelIsTakenOverOnceWhenItsServerStopsAnswering()
        {
            var config = new CommonConfig("system");
            var own = new SecServer { Name = "own", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = FreePort() } };
            var watched = new SecServer { Name = "watched", UseFastReservation = true, ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = FreePort() } };
            config.AddServer(own);
            config.AddServer(watched);
            var reserved = new SecChannel { Name = "reserved" };
            var notReserved = new SecChannel { Name = "not reserved" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, reserved);
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, notReserved);
            config.ChannelsBindings[reserved.Id] = new ChannelBindings { ServerId = watched.Id, ReservedServerId = own.Id };
            config.ChannelsBindings[notReserved.Id] = new ChannelBindings { ServerId = watched.Id };

            var server = Answer(watched.ServerNetworkInfo.Port, watched.Id);
            var listener = new Listener();
            var receiver = new ServerAvailabilityReceiver(new NoStore(), new OwnId(own.Id),
                new ReservingChannelLauncher(listener), new Backup(config));
            receiver.Refresh();
            try
            {
                Guid channelId;
                // While it answers, nothing is taken over.
                Assert.False(listener.ReservingStarted.TryTake(out channelId, 3000));
                Assert.Equal(new[] { watched.Id }, receiver.WatchedServerIds);

                server.Close();
                Assert.True(listener.ReservingStarted.TryTake(out channelId, 15000));
                Assert.Equal(reserved.Id, channelId);
                // Taken over once: later polls of the still silent server start nothing again.
                Assert.False(listener.ReservingStarted.TryTake(out channelId, 2500));
            }
            finally
            {
                // The receiver's collector polls for the process's life: with the binding gone it watches nothing, so
                // it posts no more to the closed port, which a later test's stand-in may be given.
                server.Close();
                config.ChannelsBindings.Remove(reserved.Id);
                receiver.Refresh();
                for (var i = 0; i < 100 && receiver.WatchedServerIds.Count > 0; i++)
                    Thread.Sleep(100);
            }
        }

        // Reservation: a primary server counts as failed after 2 errors in a row with fast reservation, after 10
        // without; a success starts the count anew. Only enabled channels with a reserve server are tracked.
        [Fact]
        public void ReservedServerFailsAfterErrorsInARow()
        {
            var config = new CommonConfig();
            var fast = new SecServer { Id = Guid.NewGuid(), UseFastReservation = true };
            var slow = new SecServer { Id = Guid.NewGuid() };
            config.AddServer(fast);
            config.AddServer(slow);
            var reserve = Guid.NewGuid();
            var channels = new List<SecChannel>();
            foreach (var server in new[] { fast, slow, slow })
            {
                var channel = new SecChannel { Id = Guid.NewGuid(), IsDisabled = channels.Count == 2 };
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id, ReservedServerId = reserve };
                channels.Add(channel);
            }
            var tracker = new ReservedChannelTracker(config);
            tracker.Initialize(channels);

            Assert.Equal(new[] { channels[1].Id }, tracker.GetChannelIds(slow.Id));
            tracker.UpdateCounters(fast.Id, false);
            tracker.UpdateCounters(fast.Id, true);
            tracker.UpdateCounters(fast.Id, false);
            Assert.Empty(tracker.GetFailedServers());
            tracker.UpdateCounters(fast.Id, false);
            for (var i = 0; i < 9; i++)
                tracker.UpdateCounters(slow.Id, false);
            Assert.Equal(new[] { fast.Id }, tracker.GetFailedServers());
            tracker.UpdateCounters(slow.Id, false);
            Assert.Equal(2, tracker.GetFailedServers().Count);
        }

        // ServerHost (set A) asks its reserve registry whether a channel is taken over here
        // (IsMyChannel), takes one over (TryReserve) and gives it back (RemoveReservedServer).
        [Fact]
        public void ReservedChannelIsHeldUntilGivenBackAndTheLimitStopsMore()
        {
            var registry = new ReservedChannelsManager(null);
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            registry.IsReservationActive(1);

            Assert.True(registry.TryReserve(first));
            Assert.False(registry.TryReserve(second));
            Assert.True(registry.IsReserved(first));

            registry.RemoveReservedServer(first);

            Assert.False(registry.IsReserved(first));
            Assert.True(registry.TryReserve(second));
        }

        // The server's channel reservation (ServiceModule binds IServerReserving to ReservingService; ServerHost takes it
        // under both): the reserved channels fill the tracker, at most the given number of channels reserve at once, and
        // the disabled ones are counted anew from the list.
        [Fact]
        public void ReservationKeepsToTheCapAndRecountsDisabledChannels()
        {
            var config = new Gardalor.Config.CommonConfig("system");
            var owner = new Gardalor.Config.SecServer { Name = "owner" };
            config.AddServer(owner);
            var channels = new List<Gardalor.Config.SecChannel>();
            foreach (var disabled in new[] { false, true })
            {
                var channel = new Gardalor.Config.SecChannel { Name = "cam", IsDisabled = disabled };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new Gardalor.Config.ChannelBindings { ServerId = owner.Id, ReservedServerId = Guid.NewGuid() };
                channels.Add(channel);
            }
            var registry = new ServiceRegistry2();
            registry.RegisterInstance<Gardalor.Config.ICommonConfigReader>(new CommonConfigHolder(config));
            registry.Register<Gardalor.Config.IServerReserving, ReservingService>();
            var reserving = registry.Resolve<ReservingService>();
            Assert.Same(reserving, registry.Resolve<Gardalor.Config.IServerReserving>());
            Assert.False(reserving.IsReservingAvailable(1));

            reserving.FillMyReservedChannels(channels);
            reserving.RebuildDisabledChannels();

            Assert.True(reserving.IsReservingAvailable(1));
            Assert.Equal(1, reserving.DisabledChannelCount);
            Assert.True(reserving.StartReserveUnavailableServers(channels[0].Id));
            Assert.False(reserving.StartReserveUnavailableServers(channels[1].Id));
            reserving.StopReserveAvailableServers(channels[0].Id);
            Assert.True(reserving.StartReserveUnavailableServers(channels[1].Id));
            Assert.True(reserving.IsReserving(channels[1].Id));
            Assert.Equal(2, ((Gardalor.Config.IServerReserving)reserving).AllReservedChannels.Count());
        }
    }

    // The tests of the "Timing" collection run alone, beside no other test.
    [CollectionDefinition("Timing", DisableParallelization = true)]
    public class TimingCollection
    {
    }
}
