using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveServiceTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-service-" + Guid.NewGuid().ToString("N"));
        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);
        static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The decoding service's part in reading: the raw frame of the stored encoding around the stored data.
        sealed class H264Frames : FrameDecodingService
        {
            readonly BytesMemoryManager _bytes;
            public H264Frames(BytesMemoryManager bytes) { _bytes = bytes; }

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                var data = _bytes.CreateReferencedBytesFrom(undecData.Data, undecData.Offset, undecData.Length);
                return RawFrameWrapper.CreateFromRawFrame(ef == FrameEncodingFormats.H264I ? (RawFrame)new RawH264IFrame(data) : new RawH264PFrame(data));
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // The taker of the receiver's batches (a copy of each, as the message is disposed once sent).
        sealed class Taker : Gardalor.Archiving.FrameCallback
        {
            public readonly List<ArchiveFramesMessage> Batches = new List<ArchiveFramesMessage>();
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);

            public void SendMessage(ArchiveFramesMessage message)
            {
                lock (Batches)
                    Batches.Add(message.GetCopy());
            }

            public void SetCompleted(bool completed) { Completed.Set(); }

            public bool CanAcceptFrames() { return true; }
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // Records the channel's frames into an archive file as a logic drive does (a key frame every third frame, each
        // frame's header linking back to the channel's frame before it), as ArchiveFileTests records them.
        void Record(Guid channel, int count)
        {
            var fileId = Guid.NewGuid();
            var store = new ArchiveStore(fileId, fileId.ToString("N"), _dir, 4 * 1024 * 1024, false);
            store.Header = new ArchiveFileHeader(fileId, Guid.NewGuid());
            store.Header.FilePosition = 1048576;
            Assert.True(store.WritePrefix());
            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                bool key = i % 3 == 0;
                var time = Start.AddMilliseconds(200 * i);
                var payload = Enumerable.Range(0, 50 + i).Select(b => (byte)(b + i)).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(key ? (RawFrame)new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264PFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = time;
                var last = store.Header.GetLastFramePosition(channel, FrameTypes.Image);
                var frame = new ArchiveFrame(null)
                {
                    frame = raw,
                    Header = new ArchiveFrameHeader
                    {
                        SourceId = channel, Time = time, FrameId = new FrameId { SeqId = seq, NumInSeq = i }, FrameType = FrameTypes.Video,
                        EncodingFormat = key ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P,
                        DependenciesCount = key ? 0 : i % 3,
                        Prev = last.HasValue ? new ArchivePos(fileId, last.Value) : null,
                    },
                };
                var pos = store.WriteFrame(frame);
                store.Header.UpdateHeaderInfo(channel, frame.Header.FrameId, pos.FilePos, time, key, "Cam", FrameTypes.Image, ArchiveChannelType.Main);
            }
            Assert.True(store.SetLocked(true));
            store.TryCloseWrite(true);
        }

        // The server's archive service, as the archive module registers it (one instance under both names), reads the
        // frame nearest to a time back from the archive's files: looking backward it comes with the frames from its
        // key frame, in one batch, then the receiver completes.
        [Fact]
        public void RegisteredFabricReadsTheNearestFrameWithItsKeyFrameFromTheArchiveFiles()
        {
            var channel = Guid.NewGuid();
            Record(channel, 10);
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(_dir, "archive.xml")), true, new ArchiveDrivesService(), new H264Frames(_bytes), new ConfigReader());
            archive.AddArchivePath(_dir);

            var registry = new ServiceRegistry2();
            new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
            registry.RegisterInstance<ArchiveReader>(archive); // the running server's archive
            var fabric = registry.Resolve<ArchiveFramesReceiverFabric>();
            Assert.Same(fabric, registry.Resolve<ArchiveScheduler>());

            // 10:00:00.950 is nearest to frame 5 (10:00:01), a P frame after key frame 3.
            var link = new FrameLink(channel, Start.AddMilliseconds(950), null);
            var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, link, null, Guid.NewGuid(), false, 1, false, false, false, true, SearchTypes.Nearest, false);
            var taker = new Taker();
            var receiver = fabric.GetFramesReceiver(p, taker, 1);
            receiver.Run();
            Assert.True(taker.Completed.WaitOne(30000));
            receiver.Stop();

            var batch = Assert.Single(taker.Batches, m => m.frame != null);
            Assert.Equal(FrameTypes.Video, batch.frameType);
            Assert.Equal(new[] { 3, 4, 5 }, batch.frame.FrameWithDepends.Select(f => (int)f.Id.NumInSeq));
            Assert.IsType<RawH264IFrame>(batch.frame.FrameWithDepends[0].Frame);
            Assert.Equal(Start.AddMilliseconds(1000), batch.frame.FrameWrapper.TimeStamp);
            var data = batch.frame.FrameWrapper.UndecodedRefData;
            Assert.Equal(Enumerable.Range(0, 55).Select(b => (byte)(b + 5)), data.Buffer.Skip(data.Offset).Take(data.Length));
            Assert.Equal(p.SessionId, batch.sessionId);
        }
    }
}
