using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.StorageProviding;
using Xunit;

namespace Backend.Tests
{
    // The plug-in's replication service (ClusterReplicationService): a channel recorded by another server is
    // replicated from that server's archive, frame after frame, from the start time until its archive ends.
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
    }
}
