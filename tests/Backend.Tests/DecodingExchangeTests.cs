using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.PlatformInvoke.FFmpeg;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.DecodingServer.Common.SharedMemory;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    // The exchange between the decoding server program and its clients through shared memory: the frames and pictures
    // with their headers, the command headers of any client version, the order of the frames.
    [Collection("Environment.ExitCode")]
    public class DecodingExchangeTests
    {
        // The H.264 key frame of DecoderFactoryTests (32x32, left half red, right half blue; parameter sets: 31 bytes).
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // The decoding server program as its start composes it (ServerServicesModule: the command channel, DecodingModule's
        // FrameServiceFactory over DecoderFactory) and a client's decoding system over it (SharedMemoryDecodingSystemFactory:
        // SharedMemoryFrameWriter), in one process with the server's mutex held as ServerStartup holds it: the client hands
        // an H.264 key frame, its writer puts it into the shared memory (RawFrameSerializer: RawFrameHeader), the server
        // reads it (RawFramesReader), decodes it with FFmpeg and writes the picture into the subscriber's shared memory
        // (DecodedFrameSerializer: VideoFrameHeader), and the client's reader hands it to the subscriber's handler.
        [Fact]
        public void ClientHandsAFrameAndGetsThePictureBackThroughSharedMemory()
        {
            DecodingServerTests.UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            using (new Mutex(true, ServerConstants.DecodingServerAppMutexName))
            {
                run.Start();
                try
                {
                    using (var factory = new SharedMemoryDecodingSystemFactory())
                    {
                        var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                            new Int32Size(32, 32), RotationModes.Default, IppScaleQuality.Linear, VideoRequiredTypes.RawBitmap);
                        var system = factory.CreateDecodingSystem(ChannelStreamTypes.Primary, Guid.NewGuid(), 10, RotationModes.Default, subscriber);
                        var decoded = new BlockingCollection<Tuple<DecodedFrameStatus, int, int, byte[]>>();
                        var listener = system.Subscribe(subscriber);
                        // The frame read from the shared memory is disposed when the handler returns: the handler keeps a copy.
                        listener.AddFrameDecodedHandler((status, frame) =>
                        {
                            var picture = frame as ReferencedFrame2;
                            byte[] pixels = null;
                            if (picture != null)
                                using (var plane = picture.GetPlaneData())
                                {
                                    pixels = new byte[plane.Length];
                                    System.Runtime.InteropServices.Marshal.Copy(plane.Ptr, pixels, 0, plane.Length);
                                }
                            decoded.Add(Tuple.Create(status, picture?.Width ?? 0, picture?.Height ?? 0, pixels));
                        });
                        try
                        {
                            // The server's subscriber takes frames once the attach has finished on both sides, so the key
                            // frame is handed again (a new sequence each time) until a picture arrives.
                            Tuple<DecodedFrameStatus, int, int, byte[]> result = null;
                            var waited = Stopwatch.StartNew();
                            while (result == null && waited.ElapsedMilliseconds < 8000)
                            {
                                var raw = RawFrameWrapper.CreateFromRawFrame(new Gardalor.Frames.Video.RawH264IFrame());
                                raw.UndecodedRefData = RedBlueH264.ToReferencedBytes();
                                raw.TimeStamp = raw.ReceivedTime = DateTime.UtcNow;
                                raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
                                ((IQueueWriter<FrameRef>)system).Enqueue(new FrameRef(raw, Guid.NewGuid()));
                                // With no frame in its queue for 100 ms the server's decoding system says NotReady.
                                var handed = Stopwatch.StartNew();
                                while (result == null && decoded.TryTake(out var status, Math.Max(0, 300 - (int)handed.ElapsedMilliseconds)))
                                    if (status.Item1 != DecodedFrameStatus.NotReady)
                                        result = status;
                            }
                            Assert.NotNull(result);
                            Assert.Equal(DecodedFrameStatus.Decoded, result.Item1);
                            Assert.Equal(32, result.Item2);
                            Assert.Equal(32, result.Item3);
                            // Four bytes a pixel (blue, green, red first): red on the left, blue on the right.
                            var pixels = result.Item4;
                            int left = (5 * 32 + 4) * 4, right = (5 * 32 + 28) * 4;
                            Assert.True(pixels[left + 2] > 150 && pixels[left] < 100, "left pixel not red");
                            Assert.True(pixels[right] > 150 && pixels[right + 2] < 100, "right pixel not blue");
                        }
                        finally
                        {
                            system.Dispose();
                        }
                    }
                }
                finally
                {
                    run.Stop();
                }
            }
        }

        // A client's frames cross the shared memory with their headers in the marshaller's layout (RawFrameSerializer;
        // Mono's marshaller refuses the headers' DateTime fields): a frame's times stand at their places as OLE
        // Automation dates, and the frames read back keep their times, their places in their sequence (the second
        // follows on the first) and their bytes; the key frame, read with its bytes only, finds its parameter sets
        // (SPS, PPS) among them, as the H.264 decoder starts from them.
        [Fact]
        public void FramesCrossTheSharedMemoryWithTheirHeaders()
        {
            var serializer = new RawFrameSerializer(BytesMemoryManagerFactory.Create(1 << 20, 1 << 16));
            Guid sequence = Guid.NewGuid(), source = Guid.NewGuid();
            var time = new DateTime(2026, 12, 14, 9, 30, 15, 250);
            var key = RawFrameWrapper.CreateFromRawFrame(new Gardalor.Frames.Video.RawH264IFrame());
            key.UndecodedRefData = RedBlueH264.ToReferencedBytes();
            key.TimeStamp = time;
            key.ReceivedTime = time.AddMilliseconds(40);
            key.Id = new FrameId { SeqId = sequence, NumInSeq = 7 };
            var next = RawFrameWrapper.CreateFromRawFrame(new Gardalor.Frames.Video.RawH264PFrame());
            next.UndecodedRefData = new byte[] { 0, 0, 1, 0x41, 9, 8, 7 }.ToReferencedBytes();
            next.TimeStamp = next.ReceivedTime = time.AddMilliseconds(80);
            next.Id = new FrameId { SeqId = sequence, NumInSeq = 8 };
            next.DependenciesCount = 1;
            var frame = new FrameRef(new[] { key, next }, source);

            var size = serializer.GetSerializationSize(frame);
            var memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                for (var i = 0; i < size; i++)
                    System.Runtime.InteropServices.Marshal.WriteByte(memory, i, 0);
                using (var bytes = new UnsafeBytes(memory, size))
                    serializer.SerializeTo(frame, bytes);
                var header = memory + serializer.BatchHeaderSize;
                var timeStamp = (int)System.Runtime.InteropServices.Marshal.OffsetOf<RawFrameHeader>("TimeStamp");
                Assert.Equal(time.ToOADate(), BitConverter.Int64BitsToDouble(System.Runtime.InteropServices.Marshal.ReadInt64(header + timeStamp)));

                using (var bytes = new UnsafeBytes(memory, size))
                using (var read = serializer.Deserialize(bytes))
                {
                    Assert.Equal(source, read.SrcId);
                    Assert.Equal(2, read.FrameWithDepends.Length);
                    var readKey = read.FrameWithDepends[0];
                    var readNext = read.FrameWithDepends[1];
                    Assert.Equal(time, readKey.TimeStamp);
                    Assert.Equal(time.AddMilliseconds(40), readKey.ReceivedTime);
                    Assert.Equal(time.AddMilliseconds(80), readNext.TimeStamp);
                    Assert.Equal(key.Id, readKey.Id);
                    Assert.Equal(readKey.Id, readNext.PrevFrameId);
                    Assert.Equal(1, readNext.DependenciesCount);
                    Assert.Equal(RedBlueH264, ((ByteArrayReference)readKey.UndecodedRefData).ReferencedArray());
                    Assert.IsType<Gardalor.Frames.Video.RawH264PFrame>(readNext.Frame);
                    var parameterSets = new byte[] { 0, 0, 0, 1 }.Concat(RedBlueH264.Skip(3).Take(20))
                        .Concat(new byte[] { 0, 0, 0, 1 }).Concat(RedBlueH264.Skip(26).Take(5)).ToArray();
                    Assert.Equal(parameterSets, Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(readKey.Frame).SpecInitData);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(memory);
            }
        }

        private static readonly int HeaderSize = Marshal.SizeOf<CommandHeader>();

        private static byte[] Write(CommandHeader header, int writtenSize, int bufferSize)
        {
            var bytes = new byte[bufferSize];
            var ptr = Marshal.AllocHGlobal(HeaderSize);
            try
            {
                Marshal.StructureToPtr(header, ptr, false);
                Marshal.Copy(ptr, bytes, 0, Math.Min(writtenSize, HeaderSize));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            BitConverter.GetBytes(writtenSize).CopyTo(bytes, 0);
            return bytes;
        }

        private static CommandHeader Read(byte[] bytes, out int consumed)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var start = handle.AddrOfPinnedObject();
                var ptr = start;
                var left = bytes.Length;
                var header = new BackwardCompatibilityStructureDeserializer<CommandHeader>().Deserialize(ref ptr, ref left);
                consumed = (int)(ptr.ToInt64() - start.ToInt64());
                Assert.Equal(bytes.Length - consumed, left);
                return header;
            }
            finally
            {
                handle.Free();
            }
        }

        // A client's command header crosses the shared memory as it was written, by a client of this version or of
        // an older or newer one.
        [Fact]
        public void CommandHeaderIsReadFromAnyVersionOfTheClient()
        {
            var clientId = Guid.NewGuid();
            var requestId = Guid.NewGuid();
            var header = new CommandHeader(clientId, requestId, CommandType.KeepAlive);

            var same = Read(Write(header, HeaderSize, HeaderSize + 8), out var consumed);
            Assert.Equal(HeaderSize, consumed);
            Assert.Equal(clientId, same.ClientId);
            Assert.Equal(requestId, same.RequestId);
            Assert.Equal(CommandType.KeepAlive, same.Command);

            // An older client wrote no command field: it reads as the first command, and the reader moves on by
            // what was written.
            var older = Read(Write(header, HeaderSize - 4, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize - 4, consumed);
            Assert.Equal(requestId, older.RequestId);
            Assert.Equal(CommandType.Attach, older.Command);
            Assert.Equal(HeaderSize, older.SerializableHeaderSize);

            // A newer client's longer header is read as far as this version knows it and skipped whole.
            var newer = Read(Write(header, HeaderSize + 6, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize + 6, consumed);
            Assert.Equal(CommandType.KeepAlive, newer.Command);
        }

        [Fact]
        public void DamagedOrCutHeaderIsRefused()
        {
            var header = new CommandHeader(Guid.NewGuid(), Guid.NewGuid(), CommandType.Remove);
            Assert.Throws<InvalidDataException>(() => Read(Write(header, 0, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(Write(header, HeaderSize + 1, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(new byte[3], out _));
        }

        private static byte[] ReadFrame(IFrameReader reader)
        {
            using (var frame = reader.ReadFrame(1000, CancellationToken.None))
            using (var bytes = frame.GetPlaneData())
                return bytes.ToByteArray();
        }

        // Frames cross a named shared memory from its writer (the server) to its reader (a client) in the order they
        // were written; a block is written again only after its frame has been read.
        [Fact]
        public void FramesCrossSharedMemoryInTheOrderWritten()
        {
            var platform = new SharedMemoryClientPlatform();
            var name = "DecodingTests_" + Guid.NewGuid().ToString("N");
            using (var writer = platform.CreateSharedMemoryAccessor(name, SharedMemoryFileMode.Create, 16, 2))
            using (var reader = platform.CreateSharedMemoryReader(name, SharedMemoryFileMode.OpenExisting, 16, 2))
            {
                Assert.False(reader.TryReadFrame(out _));
                writer.Write(new byte[] { 0, 1, 2, 3 }, 1, 3, 1000, CancellationToken.None);
                writer.Write(new byte[] { 9, 8 }, 0, 2, 1000, CancellationToken.None);
                Assert.Throws<TimeoutException>(() => writer.Write(new byte[] { 7 }, 0, 1, 50, CancellationToken.None));

                Assert.Equal(new byte[] { 1, 2, 3 }, ReadFrame(reader));
                writer.Write(new byte[] { 7 }, 0, 1, 1000, CancellationToken.None);
                Assert.Equal(new byte[] { 9, 8 }, ReadFrame(reader));
                Assert.Equal(new byte[] { 7 }, ReadFrame(reader));
                Assert.False(reader.TryReadFrame(out _));
            }
        }
    }
}
