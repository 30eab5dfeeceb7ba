using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CameraStreaming;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.Parser;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class DevicesTests
    {
        private static byte[] Jpeg(byte fill, int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = fill;
            b[0] = 0xFF; b[1] = 0xD8; b[length - 2] = 0xFF; b[length - 1] = 0xD9;
            return b;
        }

        /// <summary>A stand-in camera on 127.0.0.1: answers one request with the given bytes, then closes.</summary>
        private static Thread Camera(TcpListener listener, byte[] reply, StringBuilder request)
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
                new byte[] { 0xFF, 0xD8 }, new byte[] { 0xFF, 0xD8 }, IncomingBorder.First);
            Assert.Equal(a, reader.ReadBetweenMarkers());
            Assert.Equal(b, reader.ReadBetweenMarkers());
            Assert.Null(reader.ReadBetweenMarkers());
        }
    
        [Fact]
        public void RtspDigestChallengeOfACameraReplyGivesRealmNonceAndFirstQop()
        {
            string reply = "RTSP/1.0 401 Unauthorized\r\nCSeq: 2\r\n" +
                "WWW-Authenticate: Digest realm=\"IP Camera(12345)\", nonce=\"5f1e2d3c\", qop=\"auth,auth-int\"\r\n\r\n";
            var challenge = new MideDor.DevCon.IPc.Basic.RTP.DigestChallenge8(reply, "rtsp://127.0.0.1/stream1");
            Assert.Equal("IP Camera(12345)", challenge.Realm);
            Assert.Equal("5f1e2d3c", challenge.Nonce);
            Assert.Equal("auth", challenge.Qop);
            Assert.Null(new MideDor.DevCon.IPc.Basic.RTP.DigestChallenge8("WWW-Authenticate: Digest realm=\"a\", nonce=\"b\"", "x").Qop);
        }
    
        [Fact]
        public void RtpPacketWithCsrcExtensionAndPaddingGivesItsPayload()
        {
            byte[] b = {
                0xB1, 0xE0, 0x01, 0x02,              // V=2, padding, extension, 1 CSRC; marker, PT 96; seq 258
                0x00, 0x00, 0x10, 0x00,              // timestamp 4096
                0xDE, 0xAD, 0xBE, 0xEF,              // SSRC
                0x00, 0x00, 0x00, 0x01,              // CSRC
                0xAB, 0xAC, 0x00, 0x01, 9, 9, 9, 9,  // extension: profile, 1 word
                0xFF, 0xD8, 0x42,                    // payload
                0x00, 0x02 };                        // padding, its last byte the count
            byte[] framed = new byte[b.Length + 3];
            Buffer.BlockCopy(b, 0, framed, 3, b.Length);

            var p = new CameraStreaming.RtpPacket(framed, 3, b.Length);
            Assert.True(p.Marker);
            Assert.Equal(96, p.PayloadType);
            Assert.Equal(258, p.SequenceNumber);
            Assert.Equal(4096u, p.Timestamp);
            Assert.Equal(0xDEADBEEFu, p.Ssrc);
            Assert.Equal(0xABAC, p.ExtensionProfile);
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, p.ExtensionData);
            Assert.Equal(3 + 24, p.PayloadOffset);
            Assert.Equal(3, p.PayloadLength);

            b[19] = 0x05; // an extension longer than the packet is refused
            Assert.ThrowsAny<Exception>(() => new CameraStreaming.RtpPacket(b, 0, b.Length));
        }

        private static ConnectionParameters Camera(string address)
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
        private static List<byte[]> Receive(CameraStreamBase stream, int count)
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

        [Fact]
        public void AviosysHttpMjpegStreamLogsInAndDeliversTheCameraJpegs()
        {
            byte[][] jpegs = { Jpeg(4, 5000), Jpeg(5, 70000) };
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            Thread camera = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient c = listener.AcceptTcpClient())
                        using (NetworkStream s = c.GetStream())
                        {
                            byte[] b = new byte[4096];
                            string request = Encoding.ASCII.GetString(b, 0, s.Read(b, 0, b.Length));
                            lock (requests) requests.Add(request);
                            var reply = new MemoryStream();
                            if (!request.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret"))))
                            {
                                byte[] no = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nContent-Length: 0\r\n\r\n");
                                s.Write(no, 0, no.Length);
                                continue;
                            }
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=--ipcam\r\n\r\n");
                            reply.Write(head, 0, head.Length);
                            foreach (byte[] f in jpegs)
                            {
                                byte[] part = Encoding.ASCII.GetBytes("--ipcam\r\nContent-Type: image/jpeg\r\nContent-Length: " + f.Length + "\r\n\r\n");
                                reply.Write(part, 0, part.Length);
                                reply.Write(f, 0, f.Length);
                                reply.Write(new byte[] { 13, 10 }, 0, 2);
                            }
                            s.Write(reply.ToArray(), 0, (int)reply.Length);
                            Thread.Sleep(200);
                        }
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            try
            {
                var stream = new MideDor.DevCon.Aviosys.Basic.Parser.HttpMjpegSubStream(Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new SubStreamParameters(Gardalor.StreamTypes.Main));
                List<byte[]> got = Receive(stream, 2);
                Assert.Equal(jpegs[0], got[0]);
                Assert.Equal(jpegs[1], got[1]);
                lock (requests) Assert.StartsWith("GET /ipcam/mjpeg.cgi HTTP/1.1", requests[0]);
            }
            finally
            {
                listener.Stop();
            }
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

        [Fact]
        public void AviosysTcpStreamSendsItsRequestAndCutsTheRawJpegs()
        {
            byte[] a = Jpeg(7, 900), b = Jpeg(8, 40000);
            var raw = new MemoryStream();
            raw.Write(new byte[] { 9, 9 }, 0, 2); // bytes before the first picture are dropped
            raw.Write(a, 0, a.Length);
            raw.Write(b, 0, b.Length);
            raw.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                StringBuilder request = new StringBuilder();
                Camera(listener, raw.ToArray(), request);
                var stream = new MideDor.DevCon.Aviosys.Basic.Parser.AviosysTcpSubStream(Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new SubStreamParameters(Gardalor.StreamTypes.Main));
                List<byte[]> got = Receive(stream, 2);
                Assert.Equal(a, got[0]);
                Assert.Equal(b, got[1]);
                Assert.Equal("GET /cgi-bin/Stream?Video Authorization: Basic YWRtaW46c2VjcmV0?webcamPWD=UserCookie00000\r\n\r\n", request.ToString());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void CnbDescribeReplyGivesTracksDecoderConfigAndAudioCodec()
        {
            string reply = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B0F5;\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-16/8000\r\na=control:trackID=2\r\n";
            var session = new MideDor.DevCon.CNB.Basic.RTP.Core.RtspResponseParser3();
            session.RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio;

            Assert.True(session.ParseSdp(reply, false));
            Assert.Equal("rtsp://127.0.0.1/stream1/", session.ContentBase);
            Assert.Equal(96, session.VideoPayloadNumber);
            Assert.Equal("trackID=1", session.VideoTrackUrl);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 0xF5, 0 }, new ArraySegment<byte>(session.ConfigBytes, 0, 6));
            Assert.Equal(29, session.ConfigBytes.Length);
            Assert.Equal(97, session.AudioPayloadType);
            Assert.Equal("trackID=2", session.AudioTrackUrl);
            // The audio decoder's data: the codec name with its length before it, then the mode.
            Assert.Equal(new byte[] { 4, 0, 0, 0 }.Concat(Encoding.UTF8.GetBytes("G72616")), session.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, session.NegotiatedStreamType);

            // Without the decoder's config the reply is refused.
            Assert.False(new MideDor.DevCon.CNB.Basic.RTP.Core.RtspResponseParser3().ParseSdp(reply.Replace("config=000001B0F5;", ""), false));
        }

        [Fact]
        public void VivotekSliceListGivesArchiveFragmentsInUtcAndAnOpenSliceEndsNow()
        {
            string reply = "<stormgr><root>" +
                "<slices><sliceStart>2026-12-01T10:00:00.250Z</sliceStart><sliceEnd>2026-12-01T10:05:00.000Z</sliceEnd></slices>" +
                "<slices><sliceStart>2026-12-01T11:00:00.000Z</sliceStart><sliceEnd></sliceEnd></slices>" +
                "</root></stormgr>";
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model.VivotekArchiveStorage));
            var storage = (MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model.VivotekArchiveStorage)serializer.Deserialize(new StringReader(reply));
            var fragments = storage.ArchiveFragments.Select(f => f.ToArchiveFragment()).ToList();

            Assert.Equal(2, fragments.Count);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, 250, DateTimeKind.Utc), fragments[0].StartTime);
            Assert.Equal(TimeSpan.FromSeconds(299.75), fragments[0].Duration);
            Assert.Equal(new DateTime(2026, 12, 1, 11, 0, 0, DateTimeKind.Utc), fragments[1].StartTime);
            Assert.True((DateTime.UtcNow - fragments[1].EndTime).Duration() < TimeSpan.FromMinutes(1));
            Assert.Equal("2026-12-01T10:00:00.250Z", storage.ArchiveFragments[0].StartTimeString);
        }
    }
}
