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
    [Collection("Environment.ExitCode")]
    public class ArchiveServiceTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-service-" + Guid.NewGuid().ToString("N"));
        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);
        RecordedArchive _server;
        static readonly DateTime Start = new DateTime(DateTime.UtcNow.AddMinutes(-10).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

        // The decoding service's part in reading: the raw frame of the stored encoding around the stored data.
        sealed class H264Frames : FrameDecodingService
        {
            readonly BytesMemoryManager _bytes;
            public H264Frames(BytesMemoryManager bytes) { _bytes = bytes; }

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                var data = _bytes.CreateReferencedBytesFrom(undecData.Data, undecData.Offset, undecData.Length);
                return RawFrameWrapper.CreateFromRawFrame(ef == FrameEncodingFormats.H264I || ef == FrameEncodingFormats.H264_I_FRAME ? (RawFrame)new RawH264IFrame(data) : new RawH264PFrame(data));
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
            if (_server != null)
                _server.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // The channel's frames as its analyser hands them to the archive: a key frame every third frame, 200 ms apart,
        // each frame after the key frame depending on the frames back to it.
        IEnumerable<RawFrameWrapper> Frames(int count)
        {
            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                bool key = i % 3 == 0;
                var payload = new byte[] { 0, 0, 0, 1, (byte)(key ? 0x65 : 0x41) }.Concat(Enumerable.Range(0, 50 + i).Select(b => (byte)(b + i))).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(key ? (RawFrame)new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264PFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = Start.AddMilliseconds(200 * i);
                raw.Id = new FrameId { SeqId = seq, NumInSeq = i };
                if (!key)
                {
                    raw.PrevFrameId = new FrameId { SeqId = seq, NumInSeq = i - 1 };
                    raw.DependenciesCount = i % 3;
                }
                yield return raw;
            }
        }

        // The server's archive service, as the archive module registers it (one instance under both names), reads the
        // frame nearest to a time back from the recorded stream: looking backward (key frames only, as 055's reader
        // asks the engine) it is the key frame the nearest frame depends on, in one batch, then the receiver completes.
        [Fact]
        public void RegisteredFabricReadsTheKeyFrameOfTheNearestFrameFromTheRecordedStream()
        {
            var channel = Guid.NewGuid();
            _server = new RecordedArchive(_dir, new H264Frames(_bytes));
            _server.Record(channel, Frames(10));
            var archive = _server.Open(channel);

            var registry = new ServiceRegistry2();
            new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
            registry.RegisterInstance<ArchiveReader>(archive); // the running server's archive
            var fabric = registry.Resolve<ArchiveFramesReceiverFabric>();
            Assert.Same(fabric, registry.Resolve<ArchiveScheduler>());

            // Start + 950 ms is nearest to frame 5 (+1 s), a P frame after key frame 3.
            var link = new FrameLink(channel, Start.AddMilliseconds(950), null);
            var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, link, null, Guid.NewGuid(), false, 1, false, false, false, true, SearchTypes.Nearest, false);
            var taker = new Taker();
            var receiver = fabric.GetFramesReceiver(p, taker, 1);
            receiver.Run();
            Assert.True(taker.Completed.WaitOne(30000));
            receiver.Stop();

            var batch = Assert.Single(taker.Batches, m => m.frame != null);
            Assert.Equal(FrameTypes.Video, batch.frameType);
            Assert.Equal(new[] { 3 }, batch.frame.FrameWithDepends.Select(f => (int)f.Id.NumInSeq));
            Assert.IsType<RawH264IFrame>(batch.frame.FrameWrapper.Frame);
            Assert.Equal(Start.AddMilliseconds(600), batch.frame.FrameWrapper.TimeStamp);
            var data = batch.frame.FrameWrapper.UndecodedRefData;
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65 }.Concat(Enumerable.Range(0, 53).Select(b => (byte)(b + 3))), data.Buffer.Skip(data.Offset).Take(data.Length));
            Assert.Equal(p.SessionId, batch.sessionId);
        }
    }
}
