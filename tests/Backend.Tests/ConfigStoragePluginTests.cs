using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ConfigStorage.Requests;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The config-storage plug-in's services: the replication service (ClusterReplicationService), by which a channel
    // recorded by another server is replicated from that server's archive, frame after frame, from the start time until
    // its archive ends; and the report of the connected clients' monitors to a store on another server (a loopback
    // listener).
    public class ConfigStoragePluginTests
    {
        // The store can't be reached: the replicator takes the configuration from the local backup.
        private sealed class NoStore : IStorageService
        {
            public event Action AttachmentChanged { add { } remove { } }
            public bool IsStorageAvailable() => false;
            public StorageInfo GetStorageInfo() => new StorageInfo(AuthInfo.CreateFromStrings("store", "secret"), new ServerLocation("http://127.0.0.1:18081", null), Guid.NewGuid());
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

        // The recording server's archive: its frames (each message disposed once sent), then the end notice.
        private sealed class Archive : ArchiveFramesReceiverFabric
        {
            public readonly List<RawFrameWrapper> Frames = new List<RawFrameWrapper>();
            public ArchiveFramesReceiverParams Asked;
            public User AskedAs;
            public string AskedServer;

            public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                Asked = receiverParams;
                AskedAs = user;
                AskedServer = forceServerUrl;
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames, Frames);
            }
        }

        private sealed class Receiver : ArchiveFramesReceiverBase
        {
            private readonly List<RawFrameWrapper> _frames;

            public Receiver(ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max, List<RawFrameWrapper> frames) : base(p, d, max)
            {
                _frames = frames;
            }

            protected override void ExecuteReceiving(object state)
            {
                var p = (ArchiveFramesReceiverParams)state;
                foreach (var frame in _frames)
                {
                    while (!FramesDistributor.CanAcceptFrames())
                        Thread.Sleep(IdleSleepInterval);
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new FrameRef(frame, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                }
                FramesDistributor.SendMessage(new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                FramesDistributor.SetCompleted(true);
            }
        }

        [Fact]
        public void ChannelIsReplicatedFromItsRecordingServerUntilItsArchiveEnds()
        {
            var config = new CommonConfig("system");
            var recorder = new SecServer { Name = "recorder", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 18080 } };
            config.AddServer(recorder);
            var channel = new SecChannel { Name = "gate" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = recorder.Id };
            var archive = new Archive();
            for (byte i = 0; i < 40; i++) // more than the client buffers at once (32)
                archive.Frames.Add(new RawFrameWrapper(new RawH264IFrame(new ByteArrayReference(new byte[] { i, 2, 3 }))));

            var service = new ClusterReplicationService(new NoStore(), archive, new Backup(config), null, null, null);
            IChannelReplicator replicator = service.GetReplicationArchiveFramesReceiver(channel.Id);
            var replicated = new List<RawFrameWrapper>();
            var completed = 0;
            var lost = 0;
            var end = new ManualResetEvent(false);
            replicator.NewFrame += frame => replicated.Add(frame);
            replicator.AddReplicationCompletedHandler(() => { Interlocked.Increment(ref completed); end.Set(); });
            replicator.AddConnectionLostHandler(() => { Interlocked.Increment(ref lost); end.Set(); });
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

            replicator.StartReplication(start);

            Assert.True(end.WaitOne(10000));
            Thread.Sleep(200); // nothing more comes after the end
            Assert.Equal(1, completed);
            Assert.Equal(0, lost);
            Assert.Equal(archive.Frames, replicated);
            Assert.Equal(channel.Id, archive.Asked.ChannelId);
            Assert.Equal(start, archive.Asked.VideoLink.timestmp);
            Assert.True(archive.Asked.IsForward);
            Assert.False(archive.Asked.CanSkipFrames);
            Assert.Equal("store", archive.AskedAs.Name);
            Assert.Equal(recorder.GetServerUrl(), archive.AskedServer);
            replicator.Stop();
        }

        // The store stands on another server (a loopback listener here) and takes the clients' reports.
        private sealed class RemoteStore : IStorageService
        {
            private readonly string _url;
            public RemoteStore(string url) { _url = url; }
            public event Action AttachmentChanged { add { } remove { } }
            public bool IsStorageAvailable() => false;
            public StorageInfo GetStorageInfo() => new StorageInfo(AuthInfo.CreateFromStrings("store", "secret"), new ServerLocation(_url, null), Guid.NewGuid());
            public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo) { }
            public IServerConfigClient LoadStorageSettings() => new ConfigStorageServerClient(new ServerUrls(_url), GetStorageInfo().StorageAuthInfo);
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo) => new ConfigStorageServerClient(new ServerUrls(_url), authInfo);
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls) => new ConfigStorageServerClient(serverUrls, authInfo);
        }

        private sealed class OwnId : ISingleServerConfigReader
        {
            private readonly Guid _id;
            public OwnId(Guid id) { _id = id; }
            public SingleServerConfig TryGetSingleServerConfig() => null;
            public Guid TryGetServerId() => _id;
        }

        private sealed class Host : IConfigServiceHost
        {
            public ISingleServerConfigReader SingleServerConfigReader { get; set; }
            public ISingleServerConfigWriter SingleServerConfigStore => null;
            public IStorageService StorageService { get; set; }
            public IConfigStorageService ConfigStorageService { get; set; }
            public DisabledFeaturesInfo DisabledFeaturesInfo => null;
            public FallbackSettingsReader ServerIdProvider => null;
            public void Initialize(IConfigStorageService configStorageService, ServerProvidingWorker storageSyncProcessor) => throw new NotSupportedException();
        }

        // A client's info channel: the client answers the command it gets with its monitor's grid.
        private sealed class Desk : ClientChannel
        {
            private readonly IConfigServiceHost _host;
            public Desk(IConfigServiceHost host, Guid monitorId)
            {
                _host = host;
                ClientData = new ClientData { MonitorId = monitorId, IpAddress = "127.0.0.1", ComputerName = "desk" };
            }
            public override ClientData ClientData { get; }
            public override string UserName => "anna";
            public override AuthInfo AuthInfo => null;
            public override Guid ProcssorId { get; } = Guid.NewGuid();
            public override void SendEvent(CoreEvent coreEvent)
            {
                var command = (UnifiedExternalCommandEvent)coreEvent.RawEvent;
                var processor = (GetMonitorInfoProcessor)command.Payload;
                var answer = new ClientMonitorInfo { ActiveGridMode = "2x2", MonitoringGridInfo = new MonitoringGridInfo { MonitorNum = 2 } };
                Task.Run(() => new RemoteCommandDispatcher(_host, null).OnRemoteCommandCompleted(new RemoteClientCommandResult(processor.Id, answer, null)));
            }
        }

        [Fact]
        public void ConnectedClientsMonitorsAreReportedToTheStore()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var config = new CommonConfig("system");
            var own = new SecServer { Name = "own", ServerNetworkInfo = new ServerNetworkInfo { Ip = "10.0.0.5", Port = 8080 } };
            config.AddServer(own);
            var host = new Host { SingleServerConfigReader = new OwnId(own.Id), StorageService = new RemoteStore("http://127.0.0.1:" + port), ConfigStorageService = new Backup(config) };
            var monitorId = Guid.NewGuid();
            var desk = new Desk(host, monitorId);
            var reports = new BlockingCollection<SaveClientsInfoToStorageRequest>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            var context = listener.GetContext();
                            var request = BinarySerializer.Deserialize5(context.Request.InputStream) as SaveClientsInfoToStorageRequest;
                            if (request != null)
                                reports.Add(request);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // closed by the test
                    }
                }) { IsBackground = true }.Start();
                ChannelRegistry.Register(desk.ProcssorId, new ChannelHolder(desk));
                try
                {
                    new ServerClientsInfoSender(host, null, new CommonConfigHolder(config)).Start();

                    SaveClientsInfoToStorageRequest report;
                    Assert.True(reports.TryTake(out report, 10000));
                    var sent = ResponseSerializer.Deserialize<ServerRemoteClientsInfo>(report.JsonInfo);
                    Assert.Equal(own.Id, report.ServerId);
                    Assert.Equal(own.Id, sent.ServerId);
                    var client = sent.RemoteClientsInfo.Single();
                    Assert.Equal("2x2", client.ActiveGridMode);
                    Assert.Equal(2, client.MonitorInfo.MonitorNum);
                    Assert.Equal(monitorId, client.RemoteConnectionInfo.MonitorId);
                    Assert.Equal("anna", client.RemoteConnectionInfo.UserName);
                    // A client on the server's own machine is reported at the server's address.
                    Assert.Equal("10.0.0.5", client.RemoteConnectionInfo.IpAddress);
                }
                finally
                {
                    ChannelRegistry.Unregister(desk.ProcssorId);
                }
            }
        }
    }
}
