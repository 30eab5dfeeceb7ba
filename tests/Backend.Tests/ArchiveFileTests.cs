using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // An archive file as a logic drive creates, records and deletes it: frames recorded into it read back by time after
    // the file is reopened, and a deleted file leaves no data nor header copies.
    public class ArchiveFileTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-files-" + Guid.NewGuid().ToString("N"));

        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);

        static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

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

            // Reading an archive file never asks for a distributor.
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter()
            {
                throw new NotSupportedException();
            }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false)
            {
                throw new NotSupportedException();
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // Creates the file as a logic drive does (header at 1 MiB, prefix, header side files), then records the
        // channel's frames: each one's header links back to the channel's last frame, and the file header takes it in.
        ArchiveStore Record(Guid fileId, Guid channel, int count)
        {
            var store = new ArchiveStore(fileId, fileId.ToString("N"), _dir, 4 * 1024 * 1024, false);
            store.Header = new ArchiveFileHeader(fileId, Guid.NewGuid());
            store.Header.FilePosition = 1048576;
            Assert.True(store.WritePrefix());
            Assert.True(store.SetLocked(true));

            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                bool key = i % 3 == 0;
                var time = Start.AddMilliseconds(200 * i);
                var id = new FrameId { SeqId = seq, NumInSeq = i };
                var payload = Enumerable.Range(0, 50 + i).Select(b => (byte)(b + i)).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(key ? (RawFrame)new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264PFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = time;
                var last = store.Header.GetLastFramePosition(channel, FrameTypes.Image);
                var frame = new ArchiveFrame(null)
                {
                    frame = raw,
                    Header = new ArchiveFrameHeader
                    {
                        SourceId = channel, Time = time, FrameId = id, FrameType = FrameTypes.Video,
                        EncodingFormat = key ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P,
                        DependenciesCount = key ? 0 : i % 3,
                        Prev = last.HasValue ? new ArchivePos(fileId, last.Value) : null,
                    },
                };
                var pos = store.WriteFrame(frame);
                Assert.NotNull(pos);
                store.Header.UpdateHeaderInfo(channel, id, pos.FilePos, time, key, "Cam", FrameTypes.Image, ArchiveChannelType.Main);
            }
            Assert.True(store.SetLocked(true));
            store.TryCloseWrite(true);
            return store;
        }

        [Fact]
        public void RecordedFramesReadBackByTimeFromTheReopenedFile()
        {
            var fileId = Guid.NewGuid();
            var channel = Guid.NewGuid();
            Record(fileId, channel, 10);

            // Reopened as the archive loads its files: the file header comes back from the side file.
            var path = Path.Combine(_dir, fileId.ToString("N"));
            Assert.True(ArchiveStore.TryReadHeader(path, out var readId, out var length, out var header));
            Assert.Equal(fileId, readId);
            var store = new ArchiveStore(readId, fileId.ToString("N"), _dir, length.Value, false) { Header = header };
            Assert.True(store.ValidateHeader());
            Assert.Equal(Start, header.GetFirstIndependentFrameDateTime(channel, FrameTypes.Image));
            Assert.Equal(Start.AddMilliseconds(1800), header.GetLastFrameDateTime(channel, FrameTypes.Image));

            // Frames from 10:00:00.500 to 10:00:01.300: back from the channel's last frame along the links.
            var from = Start.AddMilliseconds(500);
            var to = Start.AddMilliseconds(1300);
            var decoder = new H264Frames(_bytes);
            var found = new List<ArchiveFrame>();
            var pos = new ArchivePos(fileId, header.GetLastFramePosition(channel, FrameTypes.Image).Value);
            while (pos != null)
            {
                var frameHeader = store.ReadFrameHeader(pos.FilePos);
                Assert.NotNull(frameHeader);
                if (frameHeader.Time < from)
                    break;
                if (frameHeader.Time <= to)
                    found.Insert(0, store.ReadFrame(decoder, pos.FilePos));
                pos = frameHeader.Prev;
            }

            Assert.Equal(new[] { 3, 4, 5, 6 }, found.Select(f => (int)f.frame.Id.NumInSeq));
            foreach (var f in found)
            {
                int i = (int)f.frame.Id.NumInSeq;
                Assert.Equal(Start.AddMilliseconds(200 * i), f.frame.TimeStamp);
                Assert.Equal(i % 3 == 0, f.frame.IsIFrame);
                Assert.Equal(i % 3 == 0 ? 0 : i % 3, f.frame.DependenciesCount);
                var data = f.frame.UndecodedRefData;
                Assert.Equal(Enumerable.Range(0, 50 + i).Select(b => (byte)(b + i)), data.Buffer.Skip(data.Offset).Take(data.Length));
            }

            // Past the last frame lies unwritten space: no frame there.
            Assert.Null(store.ReadFrameHeader(header.FilePosition));
            store.TryCloseRead(true);
        }

        [Fact]
        public void DeletedFileLeavesNoDataNorHeaderCopies()
        {
            var fileId = Guid.NewGuid();
            var store = Record(fileId, Guid.NewGuid(), 3);
            var path = Path.Combine(_dir, fileId.ToString("N"));
            Assert.True(File.Exists(path + ".hdr") && File.Exists(path + ".copy.hdr"));

            store.Flush();

            Assert.Empty(Directory.GetFiles(_dir));
            Assert.False(ArchiveStore.TryReadHeader(path, out _, out _, out _));
        }
    }
}
