using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the SDP parser logs through the host's log manager
    public class Basic4Tests
    {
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
            parser.InitializeParameters(new PatternParser3(new MemoryStream(bytes), new byte[] { 0xFF, 0xD8 }, new byte[] { 0xFF, 0xD9 }, IncomingBorder.Both));

            var first = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg1, first.Buffer.Skip(first.BeginOffset).Take(first.Length).ToArray());
            var second = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg2, second.Buffer.Skip(second.BeginOffset).Take(second.Length).ToArray());
        }
    
        [Fact]
        public void CamerasDescribeAndSetupAnswersGiveTheTracksCodecsAndInterleavedChannels()
        {
            const string describe =
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001f;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==\r\n" +
                "a=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:trackID=2\r\n";
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic4-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var parser = new H264SdpMediaParser(false)
            {
                RequestedStreamType = NetworkStreamType.VideoAndAudio,
                LastSdpResponse = "rtsp://127.0.0.1:554/stream1"
            };

            Assert.True(parser.ConfigureStreams(describe, true));
            Assert.Equal(NetworkStreamType.VideoAndAudio, parser.ResolvedStreamType);
            Assert.Equal("rtsp://127.0.0.1:554/stream1/", parser.LastSdpResponse);
            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal(90000, parser.PayloadClockRates[96]);
            Assert.Equal("trackID=1", parser.TrackId);
            Assert.Equal(Convert.FromBase64String("Z0IAH5WoFAFuQA=="), ((H264VideoCodec)parser.SetupState).ParameterSets.Sps);
            Assert.Equal(8, parser.AudioPayloadType);
            Assert.IsType<G711ACodec>(parser.AudioCodec);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 66334873;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("66334873", parser.SessionId);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
            Assert.False(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 4\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", false));
        }

        [Fact]
        public void H264NalParserDropsMalformedNalUnitsAndKeepsAnSpsUntilAPpsNamesIt()
        {
            byte[] start = H264FrameBuilder.StartCode;
            byte[] sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            byte[] pps = { 0x68, 0xCE, 0x38, 0x80 };
            byte[] forbidden = { 0xE7, 0x42, 0x00, 0x1F };  // forbidden_zero_bit set
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            byte[] stream = start.Concat(sps).Concat(start).Concat(forbidden).Concat(start).Concat(pps).Concat(start).Concat(idr).ToArray();

            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                var parser = new H264NalParser(memory);
                parser.ProcessNalUnit(stream, 0, stream.Length);
                var key = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(parser.GetNextFrame());
                Assert.Equal(start.Concat(sps).Concat(start).Concat(pps).ToArray(), key.SpecInitData);
            }
        }

        // A minimal AVI file as a camera's archive holds it: one H.264 video stream at 25 frames a second, every frame a key frame.
        internal static byte[] Avi(params byte[][] frames)
        {
            Func<string, byte[]> cc = Encoding.ASCII.GetBytes;
            Func<int[], byte[]> ints = values => values.SelectMany(BitConverter.GetBytes).ToArray();
            Func<string, byte[], byte[]> chunk = (id, data) => cc(id).Concat(BitConverter.GetBytes(data.Length)).Concat(data).Concat(new byte[data.Length % 2]).ToArray();
            Func<string, string, byte[], byte[]> list = (id, type, data) => chunk(id, cc(type).Concat(data).ToArray());
            int n = frames.Length;
            var avih = chunk("avih", ints(new[] { 40000, 0, 0, 0x10, n, 0, 1, 0, 16, 16, 0, 0, 0, 0 }));
            var strh = chunk("strh", cc("vidsH264").Concat(ints(new[] { 0, 0, 0, 1, 25, 0, n, 0, -1, 0 })).Concat(new byte[8]).ToArray());
            var strf = chunk("strf", ints(new[] { 40, 16, 16 }).Concat(new byte[] { 1, 0, 24, 0 }).Concat(cc("H264")).Concat(ints(new[] { 0, 0, 0, 0, 0 })).ToArray());
            var movi = new List<byte>();
            var idx = new List<byte>();
            foreach (var frame in frames)
            {
                idx.AddRange(cc("00dc").Concat(ints(new[] { 0x10, 4 + movi.Count, frame.Length })));
                movi.AddRange(chunk("00dc", frame));
            }
            var body = list("LIST", "hdrl", avih.Concat(list("LIST", "strl", strh.Concat(strf).ToArray())).ToArray())
                .Concat(list("LIST", "movi", movi.ToArray())).Concat(chunk("idx1", idx.ToArray())).ToArray();
            return list("RIFF", "AVI ", body);
        }

        [Fact]
        public void AviFileHandsOutItsVideoFramesWithTheirTimesAndRefusesASeekPastTheEnd()
        {
            byte[][] frames = { new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3 }, new byte[] { 0, 0, 0, 1, 0x41, 4, 5 }, new byte[] { 0, 0, 0, 1, 0x41, 6 } };
            byte[] file = Avi(frames);

            using (var avi = AviFile.Open(file, 0, file.Length))
            {
                Assert.Equal(Basic.Parsing.ContentLevel.AviParser.VideoCodec.AvCodecIdH264, avi.Codec);
                Assert.Equal(0.12, avi.Duration, 3);
                for (int i = 0; i < frames.Length; i++)
                {
                    TimedChunk frame;
                    Assert.Equal(Basic.Parsing.ContentLevel.ReadFrameStatus.Success, avi.ReadFrame(out frame));
                    Assert.Equal(frames[i], frame.Chunk.Buffer.Skip(frame.Chunk.BeginOffset).Take(frame.Chunk.Length).ToArray());
                    Assert.Equal(TimeSpan.FromMilliseconds(40 * i), frame.Duration);
                }
                TimedChunk none;
                Assert.Equal(Basic.Parsing.ContentLevel.ReadFrameStatus.EndOfFile, avi.ReadFrame(out none));
                Assert.Throws<Basic.Parsing.ContentLevel.AviParser.Exceptions.WrongSearchTimeException>(() => avi.SkipContent(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void DeviceFormPostIsAnsweredAfterTheBasicChallengeAndAWrongPasswordIsUnauthorized()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        if (identity.Name == "admin" && identity.Password == "secret")
                        {
                            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                            byte[] bytes = Encoding.ASCII.GetBytes("set " + body + "\r\nok\r\n");
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"cam\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            try
            {
                string url = "http://127.0.0.1:" + port + "/cgi-bin/set.cgi";
                Assert.Equal("set brightness=50|ok|", HttpDeviceHelper.PostFormText(new NetworkCredential("admin", "secret"), url, "brightness=50", Encoding.ASCII, true).Replace("\r\n", "|"));
                Assert.Throws<Gardalor.IpDevices.Exceptions.UnauthorizedException>(() => HttpDeviceHelper.PostFormText(new NetworkCredential("admin", "wrong"), url, "brightness=50", Encoding.ASCII));
            }
            finally
            {
                listener.Stop();
            }
        }

        private static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void AuthenticationParserAnswersTheChallengeWithDigestBeforeBasicAndRefusesAuthInt()
        {
            var parser = new AuthenticationParser(new NetworkCredential("admin", "secret"), "/cgi-bin/x");

            var digest = Assert.IsType<DigestAuthenticator2>(parser.GetAuthenticationProvider("Digest realm=\"cam\", nonce=\"abc123\", qop=\"auth\", Basic realm=\"cam\""));
            string header = digest.Process("GET");
            string expected = Md5(Md5("admin:cam:secret") + ":abc123:00000001:" + digest.ClientNonce + ":auth:" + Md5("GET:/cgi-bin/x"));
            Assert.StartsWith("Digest username=\"admin\", realm=\"cam\", nonce=\"abc123\", uri=\"/cgi-bin/x\"", header);
            Assert.Contains("response=\"" + expected + "\"", header);
            Assert.Contains("nc=00000001", header);

            Assert.Equal("Basic YWRtaW46c2VjcmV0", parser.GetAuthenticationProvider("Basic realm=\"cam\"").Process("GET"));
            Assert.Throws<Basic.Exceptions.UnsupportedException>(() => parser.GetAuthenticationProvider("Digest realm=\"cam\", nonce=\"abc123\", qop=\"auth-int\""));
        }

        [Fact]
        public void SoundFrameQueueCutsFramesIntoEqualPiecesAndKeepsTheRestForTheNextFrame()
        {
            byte[] sound = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
#pragma warning disable 618
            var queue = new SoundFrameQueue(160, 50);
#pragma warning restore 618
            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                queue.AddSoundFrame(new Gardalor.Frames.Sound.RawAACFrame(memory.CreateReferencedBytesFrom(sound, 0, 300), Gardalor.Frames.Sound.AACProfile.LC, 8000, 16, 1, 0));
                Assert.Equal(sound.Take(160).ToArray(), queue.NextChunk());
                Assert.Null(queue.NextChunk());

                queue.AddSoundFrame(new Gardalor.Frames.Sound.RawAACFrame(memory.CreateReferencedBytesFrom(sound, 300, 100), Gardalor.Frames.Sound.AACProfile.LC, 8000, 16, 1, 0));
                Assert.Equal(sound.Skip(160).Take(160).ToArray(), queue.NextChunk());
                Assert.Null(queue.NextChunk());
            }
        }

        [Fact]
        public void MotionStateIsReadFromTheCamerasEventText()
        {
            Assert.True(MotionStateParser.IsLaneBusy("motion: <SimpleItem Name=\"IsMotion\" Value=\"true\"/>"));
            Assert.False(MotionStateParser.IsLaneBusy("Motion <SimpleItem Name=\"State\" Value=\"0\"/>"));
            Assert.Null(MotionStateParser.IsLaneBusy("Tamper <SimpleItem Name=\"State\" Value=\"1\"/>"));
            Assert.Null(MotionStateParser.IsLaneBusy("Motion <SimpleItem Name=\"State\" Value=\"maybe\"/>"));
        }
}
}
