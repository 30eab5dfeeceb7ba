using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class StreamsTests
    {
        private static byte[] Bytes(IReferencedBytes data)
        {
            var bytes = new byte[data.Length];
            Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
            return bytes;
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 1, 2, 3, 0x0D, 0x0A, 4, 0xFF, 0xD9 };
        private static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 9, 8, 7, 6, 5, 0xFF, 0xD9 };

        // A camera's MJPEG page on loopback: multipart parts without Content-Length, sent in small pieces as a
        // camera's packets come.
        private static TcpListener MjpegCamera(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var answer = new MemoryStream();
                        Write(answer, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n"));
                        foreach (var jpeg in new[] { Jpeg1, Jpeg2, Jpeg1 })
                        {
                            Write(answer, Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\n\r\n"));
                            Write(answer, jpeg);
                            Write(answer, Encoding.ASCII.GetBytes("\r\n"));
                        }
                        var bytes = answer.ToArray();
                        for (int i = 0; i < bytes.Length; i += 7)
                        {
                            stream.Write(bytes, i, Math.Min(7, bytes.Length - i));
                            stream.Flush();
                            Thread.Sleep(2);
                        }
                        Thread.Sleep(5000);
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
        public void MjpegPartsWithoutContentLengthAreCutAtTheBoundaryOfTheAnswersContentType()
        {
            int port;
            var listener = MjpegCamera(out port);
            try
            {
                Dictionary<string, string> headers;
                using (var stream = CgiHttpClient.GetStreamWithHeaders(null, "http://127.0.0.1:" + port + "/video.cgi", out headers, false, false))
                {
                    var parser = new HttpMultipartParser();
                    parser.InitializeParameters(new ParserConfigurationStore(stream, headers));
                    foreach (var jpeg in new[] { Jpeg1, Jpeg2 })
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

        // An HTTP camera stream as a device plug-in writes one: the media path, and each part a JPEG frame.
        private class MjpegCameraStream : HttpStreamProviderBase
        {
            public MjpegCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
                : base(conParams, subParams)
            {
            }

            protected override string GetMediaPath() => "/mjpg/video.mjpg";

            protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
            {
                PushFrame(new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length)) { TimeStamp = DateTime.UtcNow });
            }
        }

        [Fact]
        public void CameraStreamConnectsToTheCameraAndGivesItsJpegFramesOnTheMainStream()
        {
            int port;
            var listener = MjpegCamera(out port);
            var host = new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streams-log-" + Guid.NewGuid().ToString("N")), "Cameras"));
            new BasicPlugin().Initialize(host);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var frames = new List<NewRawFrameEventArgs>();
            var events = new List<RawEvent>();
            var twoFrames = new ManualResetEventSlim();
            var stream = new MjpegCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            stream.RawFrameReceived += (sender, e) =>
            {
                lock (frames)
                {
                    frames.Add(e);
                    if (frames.Count == 2)
                        twoFrames.Set();
                }
            };
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                Assert.True(twoFrames.Wait(20000));
                Assert.True(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }

            lock (frames)
            {
                Assert.All(frames, f => Assert.Equal(ChannelStreamTypes.Primary, f.StreamType));
                Assert.Equal(Jpeg1, Bytes(frames[0].Frame.UndecodedRefData));
                Assert.Equal(Jpeg2, Bytes(frames[1].Frame.UndecodedRefData));
            }
            lock (events)
            {
                Assert.IsType<ConnectionAttemptDeviceEvent>(events[0]);
                Assert.Contains(events, e => e is EstablishedPhysicalConnectionDeviceEvent);
            }
        }

        [Fact]
        public void CameraStreamThatIsRefusedItsCredentialsReportsUnauthorizedAndDoesNotConnect()
        {
            // A camera that answers every request with 401, whatever credentials it is sent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.Read(new byte[4096], 0, 4096);
                            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nContent-Length: 0\r\n\r\n"));
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "wrong", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var refused = new ManualResetEventSlim();
            var stream = new MjpegCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is UnauthorizedErrorDeviceEvent)
                    refused.Set();
            };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                Assert.True(refused.Wait(20000));
                Assert.False(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }
        }

        // Bits of an H.265 NAL unit: the header, then the fields; the stop bit, byte alignment and emulation
        // prevention (00 00 03) are added as an encoder does.
        private static byte[] Nal(int type, string bits)
        {
            bits = bits.Replace(" ", "") + "1";
            bits = bits.PadRight((bits.Length + 7) / 8 * 8, '0');
            var rbsp = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2));
            var nal = new List<byte> { (byte)(type << 1), 1 };
            foreach (var b in rbsp)
            {
                if (nal.Count >= 4 && nal[nal.Count - 1] == 0 && nal[nal.Count - 2] == 0 && b <= 3)
                {
                    nal.Add(3);
                }
                nal.Add(b);
            }
            return nal.ToArray();
        }

        private static string Ue(int value)
        {
            string code = Convert.ToString(value + 1, 2);
            return new string('0', code.Length - 1) + code;
        }

        [Fact]
        public void HevcStreamWithAFragmentedKeySliceGivesAKeyFrameWithItsParameterSetsThenAPredictedFrame()
        {
            // profile, tier and level of one layer (Main profile, level 3.1)
            string ptl = "00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44) + " 01011101";
            byte[] vps = Nal(32, "0000 11 000000 000 1 " + new string('1', 16) + ptl + "1" + Ue(1) + Ue(0) + Ue(0));
            byte[] sps = Nal(33, "0000 000 1" + ptl + Ue(0) + Ue(1) + Ue(64) + Ue(64) + "0" + Ue(0) + Ue(0) + Ue(4)
                + "1" + Ue(1) + Ue(0) + Ue(0) + Ue(0) + Ue(3) + "10110101");
            byte[] pps = Nal(34, Ue(0) + Ue(0) + "0 0 000" + "1100");
            byte[] idr = Nal(19, "1 0" + Ue(0) + Ue(2) + "1010101111001101");   // IDR_W_RADL, slice_type I
            byte[] p = Nal(1, "1" + Ue(0) + Ue(1) + "0110011100011111");           // TRAIL_R, slice_type P
            byte[] startCode = { 0, 0, 0, 1 };

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new HevcVideoCodec();
                foreach (var nal in new[] { vps, sps, pps })
                {
                    decoder.Submit(nal, false, codec);
                }
                // The key slice comes as an RTP fragmentation unit in two packets (RFC 7798: payload header type 49,
                // FU header S/E and the slice's type), as a camera sends a large slice.
                int half = (idr.Length - 2) / 2;
                decoder.Submit(new byte[] { 49 << 1, 1, 0x80 | 19 }.Concat(idr.Skip(2).Take(half)).ToArray(), false, codec);
                decoder.Submit(new byte[] { 49 << 1, 1, 0x40 | 19 }.Concat(idr.Skip(2 + half)).ToArray(), true, codec);
                // The first picture is held until the next one begins.
                Assert.Empty(frames);
                decoder.Submit(p, true, codec);

                Assert.Equal(2, frames.Count);
                var key = Assert.IsType<RawHevcIFrame>(frames[0]);
                byte[] parameterSets = startCode.Concat(vps).Concat(startCode).Concat(sps).Concat(startCode).Concat(pps).ToArray();
                Assert.Equal(parameterSets, key.SpecInitData);
                Assert.Equal(parameterSets.Concat(startCode).Concat(idr).ToArray(), Bytes(key.UndecodedRefData));
                var predicted = Assert.IsType<RawHevcPFrame>(frames[1]);
                Assert.Equal(startCode.Concat(p).ToArray(), Bytes(predicted.UndecodedRefData));
            }
        }

        [Fact]
        public void RtpJpegFragmentsBecomeOneJpegWithTheHeadersTheyLeaveOut()
        {
            // RFC 2435 payloads: type 1 (4:2:0), Q 50, 32x16 pixels; the picture in two fragments, then the
            // next picture's first fragment.
            byte[] Payload(int fragmentOffset, params byte[] scan) =>
                new byte[] { 0, (byte)(fragmentOffset >> 16), (byte)(fragmentOffset >> 8), (byte)fragmentOffset, 1, 50, 4, 2 }
                    .Concat(scan).ToArray();

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new JpegVideoCodec();
                decoder.Submit(Payload(0, 0x11, 0x22, 0x33), false, codec);
                decoder.Submit(Payload(3, 0x44, 0x55), true, codec);
                Assert.Empty(frames);
                decoder.Submit(Payload(0, 0x66), true, codec);

                var jpeg = Bytes(Assert.IsType<RawMJPEGFrame>(Assert.Single(frames)).UndecodedRefData);
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0 }, jpeg.Take(7).ToArray());
                // Q 50 keeps the standard luminance table: 16 11 12 14 in zigzag order
                Assert.Equal(new byte[] { 16, 11, 12, 14 }, jpeg.Skip(7).Take(4).ToArray());
                int sof = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
                // height 16, width 32, three components, luminance sampled 2x2
                Assert.Equal(new byte[] { 0, 17, 8, 0, 16, 0, 32, 3, 0, 0x22 }, jpeg.Skip(sof + 2).Take(10).ToArray());
                Assert.Equal(new byte[] { 0xFF, 0xDA }, jpeg.Skip(jpeg.Length - 21).Take(2).ToArray());
                Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 7).ToArray());
            }
        }
    }
}
