using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.AccessControl;
using Basic.Device.Analysts.FlameDetection;
using Basic.Device.Analysts.QueueMonitoring;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using CameraStreaming;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Beward.Models.B_Series.Video;
using MideDor.DevCon.CNB.Basic.Parser;
using Xunit;

namespace Backend.Tests
{
    // The stream parsers and readers that cut a camera's bytes into frames and packets, each over a camera's bytes laid
    // out as they parse them or read from a stand-in camera on 127.0.0.1: MJPEG over HTTP (multipart parts by
    // Content-Length or boundary), raw JPEG streams cut at their markers, the RTSP MJPEG providers' frame assembler, the
    // custom header packet parser and the chunk splitter; MideDor15's PrefixedChunkParser on 003's FrameParserBase
    // (its ChunkParserBase), its StreamParserParameters on ParserParameters (its IChunkSource), made by the parser factory
    // as the plate provider makes it; the stream readers of 006_MideDor/src (the frame reader that hands on each read
    // whole, the delimited reader, the tagged motion block). The streams and parsers take their memory manager and camera
    // log from 003's BasicPlugin as the server's plug-in host loads it; the camera log and host factory holders are one
    // under both names.
    [Collection("LogFacade.LogManager")]
    public class StreamParsersTests
    {
        internal static byte[] Jpeg(byte fill, int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = fill;
            b[0] = 0xFF; b[1] = 0xD8; b[length - 2] = 0xFF; b[length - 1] = 0xD9;
            return b;
        }

        /// <summary>A stand-in camera on 127.0.0.1: answers one request with the given bytes, then closes.</summary>
        internal static Thread Camera(TcpListener listener, byte[] reply, StringBuilder request)
        {
            Thread t = new Thread(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                using (NetworkStream s = c.GetStream())
                {
                    byte[] b = new byte[4096];
                    int n = s.Read(b, 0, b.Length);
                    request.Append(Encoding.ASCII.GetString(b, 0, n));
                    s.Write(reply, 0, reply.Length);
                }
            });
            t.IsBackground = true;
            t.Start();
            return t;
        }

        [Fact]
        public void MjpegOverHttpFromACameraIsCutIntoItsJpegFrames()
        {
            byte[][] frames = { Jpeg(1, 3000), Jpeg(2, 150000), Jpeg(3, 20) };
            MemoryStream http = new MemoryStream();
            byte[] head = Encoding.ASCII.GetBytes(
                "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
            http.Write(head, 0, head.Length);
            foreach (byte[] f in frames)
            {
                byte[] part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + f.Length + "\r\n\r\n");
                http.Write(part, 0, part.Length);
                http.Write(f, 0, f.Length);
                http.Write(new byte[] { 13, 10 }, 0, 2);
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                StringBuilder request = new StringBuilder();
                Thread camera = Camera(listener, http.ToArray(), request);
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    NetworkStream s = client.GetStream();
                    byte[] get = Encoding.ASCII.GetBytes("GET /video.mjpg HTTP/1.0\r\n\r\n");
                    s.Write(get, 0, get.Length);

                    ContentLengthStreamReader reader = new ContentLengthStreamReader(s);
                    foreach (byte[] f in frames)
                    {
                        byte[] got = reader.ReadMessageBody();
                        Assert.Equal(f, got);
                        Assert.Equal("image/jpeg", reader.GetContentType());
                    }
                    Assert.Null(reader.ReadMessageBody());
                }
                camera.Join(5000);
                Assert.StartsWith("GET /video.mjpg", request.ToString());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Hands out its bytes a few at a time, as a slow network does.</summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] b) : base(b) { }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
        }

        [Fact]
        public void RawJpegStreamIsCutAtStartMarkersSplitAcrossReads()
        {
            // A raw camera stream: JPEGs one after another, cut at each FF D8 as the TCP MJPEG sub-stream does.
            byte[] a = Jpeg(7, 11), b = Jpeg(8, 9);
            MemoryStream raw = new MemoryStream();
            raw.Write(new byte[] { 0, 1, 2 }, 0, 3); // bytes before the first frame are dropped
            raw.Write(a, 0, a.Length);
            raw.Write(b, 0, b.Length);
            raw.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);

            MarkerDelimitedStreamReader reader = new MarkerDelimitedStreamReader(new TrickleStream(raw.ToArray()),
                new byte[] { 0xFF, 0xD8 }, new byte[] { 0xFF, 0xD8 }, MideDor.DevCon.CNB.Basic.Parser.IncomingBorder.First);
            Assert.Equal(a, reader.ReadBetweenMarkers());
            Assert.Equal(b, reader.ReadBetweenMarkers());
            Assert.Null(reader.ReadBetweenMarkers());
        }

        internal static ConnectionParameters Camera(string address)
        {
            // As the server starts the plug-ins: a camera stream takes its memory manager from the host and its loggers
            // from the host's camera log when made.
            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "devices-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        /// <summary>Starts a stream, waits for the given number of frames, stops it and gives their bytes.</summary>
        internal static List<byte[]> Receive(CameraStreamBase stream, int count)
        {
            var frames = new List<byte[]>();
            stream.RawFrameReceived += (sender, args) =>
            {
                var f = args.Frame;
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(f);
                byte[] b = new byte[f.UndecodedRefData.Length];
                Buffer.BlockCopy(f.UndecodedRefData.Buffer, f.UndecodedRefData.Offset, b, 0, b.Length);
                lock (frames) frames.Add(b);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= count; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
            return frames;
        }

        // The RTSP MJPEG providers' base: the video payloads it is handed in pieces of any size go through its
        // MjpegFrameAssembler, which gives each picture from FF D8 to FF D9 as one frame of the stream.
        private class PiecewiseMjpegStream : MjpegFrameProvider5
        {
            private readonly byte[] payload;

            public PiecewiseMjpegStream(ConnectionParameters conParams, byte[] payload)
                : base(conParams, new SubStreamParameters(Gardalor.StreamTypes.Main))
            {
                this.payload = payload;
            }

            protected override void PlaybackLoop(CancellationToken token)
            {
                for (int i = 0; i < payload.Length; i += 5)
                    MjpegSink.ProcessData(payload, i, Math.Min(5, payload.Length - i));
                token.WaitHandle.WaitOne();
            }

            protected override void ClearSources() { }
        }

        [Fact]
        public void MjpegProviderCutsPicturesOutOfPiecesOfAnySize()
        {
            byte[] a = Jpeg(1, 12), b = Jpeg(2, 3000);
            var raw = new MemoryStream();
            raw.Write(new byte[] { 9, 0xFF, 9, 9 }, 0, 4); // bytes before the first picture are dropped
            raw.Write(a, 0, a.Length); // its end marker is cut between two pieces
            raw.Write(b, 0, b.Length);
            List<byte[]> got = Receive(new PiecewiseMjpegStream(Camera("127.0.0.1"), raw.ToArray()), 2);
            Assert.Equal(a, got[0]);
            Assert.Equal(b, got[1]);
        }

        private static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 1, 2, 3, 0x0D, 0x0A, 4, 0xFF, 0xD9 };

        private static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 9, 8, 7, 6, 5, 0xFF, 0xD9 };

        private static byte[] Part(byte[] jpeg)
        {
            var head = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            return head.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        // A camera's MJPEG page on loopback: one HTTP answer of multipart/x-mixed-replace parts, sent piece by piece.
        private static TcpListener MjpegCamera(out string url)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/mjpg/video.mjpg";
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var request = new byte[4096];
                        stream.Read(request, 0, request.Length);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        foreach (var part in new[] { Part(Jpeg1), Part(Jpeg2) })
                        {
                            stream.Write(part, 0, 30);
                            stream.Flush();
                            Thread.Sleep(50);
                            stream.Write(part, 30, part.Length - 30);
                        }
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void MjpegOverHttpIsSplitIntoItsJpegFramesByContentLength()
        {
            string url;
            var listener = MjpegCamera(out url);
            try
            {
                Dictionary<string, string> headers;
                using (var stream = CgiHttpClient.GetStreamWithHeaders(null, url, out headers, false, false))
                {
                    Assert.StartsWith("multipart/x-mixed-replace", headers["content-type"]);
                    var parser = new LegacyHttpParser(stream);
                    var first = parser.ReadChunk(CancellationToken.None);
                    Assert.Equal(Jpeg1, first.Buffer.Skip(first.BeginOffset).Take(first.Length).ToArray());
                    Assert.Equal("image/jpeg", parser.ContentType);
                    var second = parser.ReadChunk(CancellationToken.None);
                    Assert.Equal(Jpeg2, second.Buffer.Skip(second.BeginOffset).Take(second.Length).ToArray());
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void JpegFramesAreCutOutOfARawStreamByTheirStartAndEndMarkers()
        {
            var bytes = new byte[] { 0, 0, 7 }.Concat(Jpeg1).Concat(new byte[] { 5 }).Concat(Jpeg2).Concat(new byte[20]).ToArray();
            var parser = new PatternParser2();
            parser.InitializeParameters(new PatternParser3(new MemoryStream(bytes), new byte[] { 0xFF, 0xD8 }, new byte[] { 0xFF, 0xD9 }, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.Both));

            var first = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg1, first.Buffer.Skip(first.BeginOffset).Take(first.Length).ToArray());
            var second = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg2, second.Buffer.Skip(second.BeginOffset).Take(second.Length).ToArray());
        }

        [Fact]
        public void MultipartParserWithoutContentTypeLogsToTheCameraLogAndReadsByContentLength()
        {
            // The plug-ins set the camera log under LogFacade; the parser logs the missing Content-Type through LogHelper.
            PluginFactory.GetDeviceRegistry();
            var bytes = Encoding.ASCII.GetBytes("Content-Length: 3\r\n\r\nabc");
            var parser = new HttpMultipartParser();
            parser.InitializeParameters(new ParserConfigurationStore(new MemoryStream(bytes), new Dictionary<string, string>()));
            var chunk = parser.ReadChunk(CancellationToken.None);
            Assert.Equal("abc", Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length));
        }

        [Fact]
        public void MultipartParserInitializedForASecondAnswerCutsItAtThatAnswersBoundary()
        {
            var parser = new HttpMultipartParser();
            foreach (var boundary in new[] { "first", "second" })
            {
                var part = "--" + boundary + "\r\nContent-Type: text/plain\r\n\r\nthe " + boundary.Length + " letters\r\n";
                var bytes = Encoding.ASCII.GetBytes(part + part);
                var headers = new Dictionary<string, string> { { "content-type", "multipart/x-mixed-replace; boundary=" + boundary } };
                parser.InitializeParameters(new ParserConfigurationStore(new MemoryStream(bytes), headers));
                var chunk = parser.ReadChunk(CancellationToken.None);
                Assert.Equal("the " + boundary.Length + " letters", Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length));
            }
        }

        // A stream whose reads fail, as a dropped connection does.
        private class BrokenStream : MemoryStream
        {
            public override int Read(byte[] buffer, int offset, int count) => throw new IOException("connection reset");
        }

        [Fact]
        public void CustomHeaderParserSplitsPacketsSkippingJunkAndEndsAtTheStreamsEnd()
        {
            // Interleaved packets (signature 0x00 0x10, 13-bit length in bytes 2-3) with junk before and between them.
            var bytes = new List<byte> { 0xAA, 0xBB, 0x00, 0x10, 0x01, 0x08 };
            for (byte b = 1; b <= 33; b++) bytes.Add(b);
            bytes.AddRange(new byte[] { 0x55, 0x00, 0x10, 0x00, 0x10, 7, 8 });
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes.ToArray())));
            var payloads = new List<byte[]>();
            parser.PacketHandler = (header, data) =>
            {
                var copy = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.BeginOffset, copy, 0, data.Length);
                payloads.Add(copy);
            };

            Assert.Throws<EndOfStreamException>(() => parser.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None));

            Assert.Equal(2, payloads.Count);
            Assert.Equal(Enumerable.Range(1, 33).Select(i => (byte)i).ToArray(), payloads[0]);
            Assert.Equal(new byte[] { 7, 8 }, payloads[1]);
        }

        [Fact]
        public void CustomHeaderParserWrapsAReadErrorUnlessItsStateSuppressesIt()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basica-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var factory = new ParserFactoryImpl();
            var strict = factory.CreateParser<SingleParser>(new CustomStreamParser(new BrokenStream(), new ParseStateFlag()));
            var error = Assert.Throws<Basic.Parsing.TransportLevel.Custom.CustomParserException>(
                () => strict.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None));
            Assert.IsType<IOException>(error.InnerException);

            var lenient = factory.CreateParser<SingleParser>(new CustomStreamParser(new BrokenStream(), new ParseStateFlag { SuppressExceptions = true }));
            lenient.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None); // logged, and the processing ends
        }

        // The headered-packet parsers (SingleParserV12, SingleParserV22) over a stream that ends while they look for the
        // next start marker: the search stops with an error instead of reading the closed stream forever.
        [Fact]
        public void HeaderedPacketParsersStopWhenTheStreamEndsBeforeAStartMarker()
        {
            byte[] marker = { 0x55, 0xAA };
            Func<ByteDataChunk, SegmentHeader> cutter = b => new SegmentHeader(new[] { b.Buffer[b.BeginOffset], b.Buffer[b.BeginOffset + 1] }, 0, 0, 0, 0, 0);
            Action<ByteDataChunk, byte> handler = (b, c) => { };
            var parsers = new Action[]
            {
                () => new SingleParserV12(new MemoryStream(Enumerable.Repeat((byte)1, 64).ToArray()), cutter, handler, 4, marker).ProcessPackets(CancellationToken.None),
                () => new SingleParserV22(new MemoryStream(Enumerable.Repeat((byte)1, 64).ToArray()), cutter, handler, 4, marker).ProcessPackets(CancellationToken.None),
            };
            foreach (var parse in parsers)
            {
                var run = System.Threading.Tasks.Task.Run(() => Assert.Throws<ParsingException>(parse));
                Assert.True(run.Wait(10000));
            }
        }

        [Fact]
        public void ChunkSplitterGivesWholeBlocksAndKeepsTheRest()
        {
            var splitter = new ChunkSplitter(100);
            var data = new byte[280];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)i;

            Assert.Null(splitter.Add(data, 0, 30));
            var chunk = splitter.Add(data, 30, 250);

            Assert.Equal(200, chunk.Length);
            Assert.Equal(0, chunk.Buffer[chunk.BeginOffset]);
            Assert.Equal(199, chunk.Buffer[chunk.BeginOffset + 199]);

            // The 80 bytes held back open the next block.
            var next = splitter.Add(new byte[20], 0, 20);
            Assert.Equal(100, next.Length);
            Assert.Equal((byte)200, next.Buffer[next.BeginOffset]);
        }

        [Fact]
        public void ChunkSplitterKeepsWorkingAfterItsSizeShrinksBelowTheHeldBytes()
        {
            var splitter = new ChunkSplitter(100);
            var data = new byte[80];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)i;

            Assert.Null(splitter.Add(data, 0, 80));
            // Only the first 50 held bytes fit the smaller size; they make the next block.
            splitter.SplitSize = 50;
            var chunk = splitter.Add(new byte[10], 0, 10);

            Assert.Equal(50, chunk.Length);
            Assert.Equal((byte)49, chunk.Buffer[chunk.BeginOffset + 49]);
        }

        private static byte[] PartWithHeaders(string headers, byte[] body)
        {
            return Encoding.ASCII.GetBytes(headers).Concat(body).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        // MjpegFrameReader on the multipart answer of an MJPEG camera: each part's body by its Content-Length
        // (or DataLen), its Content-Type kept, and null at the end of the stream.
        [Fact]
        public void MjpegFrameReaderSplitsMultipartStream()
        {
            var one = new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 };
            var two = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            var bytes = PartWithHeaders("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: 6\r\n\r\n", one)
                .Concat(PartWithHeaders("--myboundary\r\nContent-Type: image/jpeg\r\nDataLen: 300000\r\n\r\n", two)).ToArray();
            var reader = new MjpegFrameReader(new MemoryStream(bytes));

            Assert.Equal(one, reader.ReadSegment());
            Assert.Equal("image/jpeg", reader.ContentType);
            Assert.Equal(two, reader.ReadSegment());
            Assert.Equal(300000, reader.ExpectedLength);
            Assert.Null(reader.ReadSegment());
        }

        // A length beyond the reader's limit is bad camera data, not a buffer to grow.
        [Fact]
        public void MjpegFrameReaderRejectsOversizedLength()
        {
            var bytes = Encoding.ASCII.GetBytes("--b\r\nContent-Length: 999999999\r\n\r\n");
            var reader = new MjpegFrameReader(new MemoryStream(bytes));
            Assert.Throws<IOException>(() => reader.ReadSegment());
        }

        private static readonly byte[] Prefix = { 0x00, 0x00, 0x00, 0x9C, 0x00, 0x00, 0x00, 0xB0 }; // the plate provider's

        [Fact]
        public void EventStreamIsCutIntoFixedLengthPacketsAtThePrefix()
        {
            var packet = Prefix.Concat(Enumerable.Range(0, 146).Select(i => (byte)i)).ToArray(); // 154 bytes, prefix counted
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "application/octet-stream", new byte[] { 1, 2, 3, 4, 5, 6 }.Concat(packet).ToArray(),
                new[] { "GET /events HTTP/1.1" });
            try
            {
                using (var client = new TcpClient("127.0.0.1", ((System.Net.IPEndPoint)camera.LocalEndpoint).Port))
                {
                    var stream = client.GetStream();
                    var request = Encoding.ASCII.GetBytes("GET /events HTTP/1.1\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    var head = new List<byte>();
                    while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                        head.Add((byte)stream.ReadByte());

                    var asm = typeof(FrameParserBase).Assembly;
                    var parameters = (ParserParameters)Activator.CreateInstance(asm.GetType("StreamParserParameters", true),
                        new object[] { stream, Prefix, 154 });
                    var parserType = asm.GetType("PrefixedChunkParser", true);
                    var parser = typeof(ParserFactoryImpl).GetMethod("CreateParser").MakeGenericMethod(parserType)
                        .Invoke(new ParserFactoryImpl(), new object[] { parameters });
                    for (int i = 0; i < 3; i++)
                    {
                        var chunk = (ByteDataChunk)parserType.GetMethod("ReadChunk").Invoke(parser, new object[] { CancellationToken.None });
                        Assert.Equal(packet, chunk.Buffer.Skip(chunk.BeginOffset).Take(chunk.Length).ToArray());
                    }
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void EventPacketIsReturnedWholeWhenItsPrefixArrivesBeforeTheRestOfThePacket()
        {
            var packet = Prefix.Concat(Enumerable.Range(0, 146).Select(i => (byte)i)).ToArray(); // 154 bytes, prefix counted
            var bytes = new byte[10].Concat(packet).Concat(packet).Concat(Prefix).ToArray();
            var asm = typeof(FrameParserBase).Assembly;
            var parameters = (ParserParameters)Activator.CreateInstance(asm.GetType("StreamParserParameters", true),
                new object[] { new TrickleStream(bytes), Prefix, 154 });
            var parserType = asm.GetType("PrefixedChunkParser", true);
            var parser = typeof(ParserFactoryImpl).GetMethod("CreateParser").MakeGenericMethod(parserType)
                .Invoke(new ParserFactoryImpl(), new object[] { parameters });
            for (int i = 0; i < 2; i++)
            {
                var chunk = (ByteDataChunk)parserType.GetMethod("ReadChunk").Invoke(parser, new object[] { CancellationToken.None });
                Assert.Equal(packet, chunk.Buffer.Skip(chunk.BeginOffset).Take(chunk.Length).ToArray());
            }
        }

        [Fact]
        public void RemainderFrameReader_HandsOnEachReadAsOneFrameAndNullAtTheEnd()
        {
            var data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            using (var stream = new MemoryStream(data))
            {
                var reader = new RemainderFrameReader2(stream);

                Assert.Equal(data, reader.GetFrameBytes());
                Assert.Null(reader.GetFrameBytes());
            }
        }

            // Writes value's low `bits` bits, highest first, from bit position `at` (bit 0 is the top bit of bytes[0]).
        private static void PutBits(byte[] bytes, int at, int bits, int value)
        {
            for (int i = 0; i < bits; i++)
                if (((value >> (bits - 1 - i)) & 1) != 0)
                    bytes[(at + i) / 8] |= (byte)(0x80 >> ((at + i) % 8));
        }

        private static void PutMotionRecord(byte[] entries, int at, int kind, int subtype, int flags, int x, int y, int width, int height)
        {
            PutBits(entries, at, 1, kind);
            PutBits(entries, at + 1, 1, subtype);
            PutBits(entries, at + 2, 7, flags);
            PutBits(entries, at + 9, 10, x);
            PutBits(entries, at + 19, 10, y);
            PutBits(entries, at + 29, 10, width);
            PutBits(entries, at + 39, 10, height);
        }

        // The camera's tagged block as the MJPEG stream reader gets it: length, tag, flags, timestamp, the motion
        // entries (4 bytes each) and the data behind them.
        private static byte[] TaggedMotionBlock(int blockLength)
        {
            var buffer = new byte[38];
            buffer[0] = (byte)(blockLength >> 24); buffer[1] = (byte)(blockLength >> 16); buffer[2] = (byte)(blockLength >> 8); buffer[3] = (byte)blockLength;
            Array.Copy(System.Text.Encoding.ASCII.GetBytes("MOTN"), 0, buffer, 4, 4);
            buffer[8] = 0x2A; // upper nibble 2, flag bits 1010
            buffer[13] = 0x01; buffer[14] = 0x02; buffer[15] = 0x03; buffer[16] = 0x04;
            buffer[19] = 4; // four entries: 128 bits, two motion records
            var entries = new byte[16];
            PutMotionRecord(entries, 0, 1, 0, 5, 100, 200, 300, 400);
            PutMotionRecord(entries, 49, 0, 1, 77, 1023, 0, 512, 7);
            Array.Copy(entries, 0, buffer, 20, 16);
            buffer[36] = 0xAB; buffer[37] = 0xCD;
            return buffer;
        }

        [Fact]
        public void TaggedBlockDecodesTheMotionRecordsOfAMotionBlockAndKeepsTheDataBehindThem()
        {
            var block = new MideDor.TaggedBlock(TaggedMotionBlock(34), 0, 38, 2);

            Assert.Equal("MOTN", block.BlockTag);
            Assert.Equal(2, block.UpperNibble);
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, block.FlagBits);
            Assert.Equal(0x01020304u, block.TimeStamp);
            Assert.Equal(2, block.MotionBlocks.Length);
            var first = block.MotionBlocks[0];
            Assert.Equal(new[] { 1, 0, 5, 100, 200, 300, 400 }, new[] { (int)first.Kind, first.Subtype, first.Flags, first.X, first.Y, first.Width, first.Height });
            var second = block.MotionBlocks[1];
            Assert.Equal(new[] { 0, 1, 77, 1023, 0, 512, 7 }, new[] { (int)second.Kind, second.Subtype, second.Flags, second.X, second.Y, second.Width, second.Height });
            Assert.Equal(new byte[] { 0xAB, 0xCD }, block.Data);
        }

        [Fact]
        public void TaggedBlockRejectsABlockLongerThanTheBufferHolds()
        {
            Assert.Throws<ArgumentException>(() => new MideDor.TaggedBlock(TaggedMotionBlock(40), 0, 38, 2));
        }

        [Fact]
        public void RtspFrameReaderGivesNullAgainWhenTheStreamEndedInsideAFramesBody()
        {
            var data = System.Text.Encoding.ASCII.GetBytes("Content-Length: 5\r\n\r\nab");
            var reader = new RtspFrameReader(new MemoryStream(data));

            Assert.Null(reader.ReadFrame());
            // Called again after the stream ended, the reader still waits for the frame's 5 bytes.
            Assert.Null(reader.ReadFrame());
            Assert.Equal(5, reader.ContentLength);
        }

            [Fact]
        public void DelimitedStreamReaderCutsEachJpegBetweenItsMarkersOutOfTheCameraStream()
        {
            var soi = new byte[] { 0xFF, 0xD8 };
            var eoi = new byte[] { 0xFF, 0xD9 };
            var data = new List<byte>();
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("--boundary\r\n\r\n"));
            data.AddRange(soi); data.AddRange(new byte[] { 1, 2, 3 }); data.AddRange(eoi);
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("\r\n--boundary\r\n\r\n"));
            data.AddRange(soi); data.AddRange(new byte[] { 4, 5 }); data.AddRange(eoi);
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("\r\n"));

            var both = new DelimitedStreamReader(new MemoryStream(data.ToArray()), soi, eoi, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.Both);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, both.ReadSegment());
            Assert.Equal(new byte[] { 0xFF, 0xD8, 4, 5, 0xFF, 0xD9 }, both.ReadSegment());
            // The stream ends without another picture.
            Assert.Null(both.ReadSegment());

            var bodies = new DelimitedStreamReader(new MemoryStream(data.ToArray()), soi, eoi, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.NoBorders);
            Assert.Equal(new byte[] { 1, 2, 3 }, bodies.ReadSegment());
            Assert.Equal(new byte[] { 4, 5 }, bodies.ReadSegment());
        }

        [Fact]
        public void MjpegPartsWithoutContentLengthAreCutAtTheBoundaryOfTheAnswersContentType()
        {
            int port;
            var listener = HttpStreamProviderTests.MjpegCamera(out port);
            try
            {
                Dictionary<string, string> headers;
                using (var stream = CgiHttpClient.GetStreamWithHeaders(null, "http://127.0.0.1:" + port + "/video.cgi", out headers, false, false))
                {
                    var parser = new HttpMultipartParser();
                    parser.InitializeParameters(new ParserConfigurationStore(stream, headers));
                    foreach (var jpeg in new[] { HttpStreamProviderTests.Jpeg1, HttpStreamProviderTests.Jpeg2 })
                    {
                        var chunk = parser.ReadChunk(CancellationToken.None);
                        Assert.Equal(jpeg, chunk.Buffer.Skip(chunk.BeginOffset).Take(chunk.Length).ToArray());
                        Assert.Equal("image/jpeg", parser.ContentType);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
