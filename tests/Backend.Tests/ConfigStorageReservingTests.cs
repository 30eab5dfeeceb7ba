using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.StorageProviding;
using Xunit;

namespace Backend.Tests
{
    // Reservation watch (ServerAvailabilityReceiver): a server whose channels this server reserves is polled with
    // ServerIsAvailableRequest; when it does not answer, this server is told to take its reserved channels over.
    [CollectionDefinition("Timing", DisableParallelization = true)]
    public class TimingCollection
    {
    }

    [Collection("Timing")] // it reads availability from poll timings: it runs alone, not beside other tests
    public class ConfigStorageReservingTests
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
    }
}
