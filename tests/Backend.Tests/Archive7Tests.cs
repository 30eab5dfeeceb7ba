using System;
using System.IO;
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
    // Issue 25 (part archive7): a channel's stream into the archive is the engine's RawFrameArchiveWriter
    // (ArchiveManager2.CreateFramesWriterStream), which turns each frame into its stream's chunk before the archive saves it.
    public class Archive7Tests
    {
        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // Nothing is made back from the archive here (no server runs, so the archive writes nothing).
        internal class NoDecoding : FrameDecodingService
        {
            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // A dependent frame reaches the archive only after the frame it follows on; the bytes to write are counted for
        // each frame passed on (also while the archive writes nothing, as here with no server running).
        [Fact]
        public void ChannelStreamPassesADependentFrameOnlyAfterTheFrameItFollows()
        {
            var bytes = new BytesMemoryManager(1024 * 1024, 4096);
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(Path.GetTempPath(), "archive7-" + Guid.NewGuid().ToString("N") + ".xml")), true, new ArchiveDrivesService(), new NoDecoding(), new ConfigReader());
            var writer = (RawFrameArchiveWriter)archive.CreateFramesWriterStream(ArchiveTypes.MainArchive, Guid.NewGuid());
            var seq = Guid.NewGuid();
            var key = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3 })));
            key.Id = new FrameId { SeqId = seq, NumInSeq = 0 };
            key.TimeStamp = DateTime.UtcNow;
            var next = RawFrameWrapper.CreateFromRawFrame(new RawH264PFrame(bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x41, 9 })));
            next.Id = new FrameId { SeqId = seq, NumInSeq = 1 };
            next.PrevFrameId = key.Id;
            next.DependenciesCount = 1;
            next.TimeStamp = key.TimeStamp.AddMilliseconds(40);

            int written;
            Assert.False(writer.TryWriteAsync(next, out written));
            Assert.Equal(0, written);
            Assert.True(writer.TryWriteAsync(key, out written));
            Assert.Equal(8, written);
            Assert.True(writer.TryWriteAsync(next, out written));
            Assert.Equal(6, written);
        }
    }
}
