using System;
using System.IO;
using System.Net;
using System.Threading;
using Basic.Exceptions;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using System.Text.RegularExpressions;
using Xunit;
using Basic.Device.MultiChanneling;
using Gardalor.RealTimeFrameProviding;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the log manager is one static for the process: tests that set it do not run side by side
    public class BasicTests
    {
        // An RTP packet as a camera sends it: V=2, no padding/extension, one CSRC, marker set, PT 96,
        // sequence 0x1234, timestamp 0x01020304, SSRC 0xDEADBEEF.
        private static readonly byte[] RtpPacket =
        {
            0x81, 0xE0, 0x12, 0x34, 0x01, 0x02, 0x03, 0x04, 0xDE, 0xAD, 0xBE, 0xEF, 0x00, 0x00, 0x00, 0x07, 0x65, 0x88,
        };

        [Fact]
        public void RtpHeaderReadsThePacketAndBuildsItBackInterleaved()
        {
            var header = new RtpHeader();
            header.Parse(RtpPacket, 0, RtpPacket.Length);

            Assert.Equal(2, header.Version);
            Assert.Equal(1, header.CsrcCount);
            Assert.Equal(16, header.HeaderLength);
            Assert.True(header.Marker);
            Assert.Equal(96, header.PayloadType);
            Assert.Equal(0x1234, header.SequenceNumber);
            Assert.Equal(0x01020304u, header.Timestamp);
            Assert.Equal(0xDEADBEEFu, header.Ssrc);

            // Sent over the RTSP connection: '$', channel, 16-bit length, then a 12-byte header and the payload.
            var memory = new BytesMemoryManager(1 << 20, 4096);
            using (var payload = memory.CreateReferencedBytesFrom(new byte[] { 0x65, 0x88 }))
            using (var packet = header.BuildPacket(memory, 2, payload))
            {
                Assert.Equal(new byte[] { 0x24, 2, 0, 14 }, new[] { packet[0], packet[1], packet[2], packet[3] });
                var back = new RtpHeader();
                back.Parse(packet.Buffer, packet.Offset + 4, packet.Length - 4);
                Assert.Equal(12, back.HeaderLength);
                Assert.True(back.Marker);
                Assert.Equal(96, back.PayloadType);
                Assert.Equal(0x1234, back.SequenceNumber);
                Assert.Equal(0xDEADBEEFu, back.Ssrc);
                Assert.Equal(0x88, packet[17]);
            }
        }

        [Fact]
        public void DataQueueHandsItemsOutInOrderAndDropsTheOldestWhenFull()
        {
            var queue = new DataQueue<int>(2);
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);

            Assert.True(queue.Overload);
            Assert.Equal(1, queue.ShrinkedCnt);
            Assert.Equal(2, queue.Dequeue());
            Assert.Equal(3, queue.Dequeue(10));
            Assert.False(queue.HasData);
            Assert.Equal(0, queue.Dequeue(10));
            queue.Dispose();
        }

        [Fact]
        public void RegexVerificatorJudgesFoundDevicesByBrandAndModel()
        {
            var verificator = new RegexVerificator(new Regex("Acme"), new Regex(@"IPC-\d+"));

            Assert.Equal(VerificationType.Allowed, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "IPC-200" }));
            // The brand matches but the model does not: the device belongs to the brand, not to this type.
            Assert.Equal(VerificationType.Denied, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "NVR-8" }));
            Assert.Equal(VerificationType.Skip, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Other", ModelName = "Cam" }));
            var announced = new DeviceInformation { ModelName = "X" };
            announced.AdditionalParameters.Add("FriendlyName", "Acme IPC-7 dome");
            Assert.Equal(VerificationType.Allowed, verificator.IdentifyDevice(announced));

            // The more specific verificator (longer model pattern) comes first; a brand-only one comes last.
            var specific = new RegexVerificator(new Regex("Acme"), new Regex(@"IPC-20\d"));
            var brandOnly = new RegexVerificator(new Regex("Acme"));
            Assert.True(specific.CompareTo(verificator) < 0);
            Assert.True(verificator.CompareTo(brandOnly) < 0);
            Assert.Equal(VerificationType.Allowed, brandOnly.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "NVR-8" }));
        }

        [Fact]
        public void FrameRateLimiterPacesFramesByTheirTimestampsAtTheGivenSpeed()
        {
            var handed = new System.Collections.Generic.List<DateTime>();
            var limiter = new FrameRateLimiter(2.0, frame => handed.Add(frame.TimeStamp));
            var start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var memory = new BytesMemoryManager(1 << 20, 4096);

            limiter.ProcessFrame(new RawH264PFrame(memory.CreateReferencedBytes(4)) { TimeStamp = start });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // 400 ms of stream time at double speed: about 200 ms of waiting.
            limiter.ProcessFrame(new RawH264PFrame(memory.CreateReferencedBytes(4)) { TimeStamp = start.AddMilliseconds(400) });
            watch.Stop();

            Assert.InRange(watch.ElapsedMilliseconds, 150, 900);
            Assert.Equal(new[] { start, start.AddMilliseconds(400) }, handed);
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
        public void AdtsFrameParserSplitsAnRtpAacPacketAndStripsAdtsHeaders()
        {
            // RFC 3640 AAC-hbr: AU-headers-length 32 bits, two AU headers (13-bit size, 3-bit index), then the
            // access units: 4 raw bytes, then 9 bytes that start with an ADTS header (LC, 44.1 kHz, stereo).
            byte[] packet =
            {
                0x00, 0x20, 0x00, 0x20, 0x00, 0x48,
                0xAA, 0xBB, 0xCC, 0xDD,
                0xFF, 0xF1, 0x50, 0x80, 0x01, 0x3F, 0xFC, 0x21, 0x10,
            };
            var parser = new AdtsFrameParser(new BytesMemoryManager(1 << 20, 4096));
            // AudioSpecificConfig 0x1408: AAC LC, 16 kHz, one channel.
            parser.ApplyDecoderConfig(new DecoderConfig { Config = 0x1408, SizeLength = 13, IndexLength = 3, IndexDeltaLength = 3 });

            var frames = parser.ReadFrames(packet, 0, packet.Length);

            Assert.Equal(2, frames.Count);
            Assert.Equal(AACProfile.LC, frames[0].Profile);
            Assert.Equal(16000, frames[0].SampleRate);
            Assert.Equal(1, frames[0].Channels);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, Bytes(frames[0].UndecodedRefData));
            Assert.Equal(44100, frames[1].SampleRate);
            Assert.Equal(2, frames[1].Channels);
            Assert.Equal(new byte[] { 0x21, 0x10 }, Bytes(frames[1].UndecodedRefData));
        }

        [Fact]
        public void DigestAuthorizationMatchesTheRfc2617Example()
        {
            string header = AuthenticationHelper.BuildDigestAuthorizationWithQop("Mufasa", "Circle Of Life",
                "testrealm@host.com", "dcd98b7102dd2f0e8b11d0f600bfb0c093", 1, "0a4f113b", "auth", "GET", "/dir/index.html");

            Assert.Contains("response=\"6629fae49393a05397450978507c4ef1\"", header);
            Assert.Contains("nc=00000001", header);
        }

        [Fact]
        public void HttpAuthenticatorAnswersTheSchemeTheCameraAsksFor()
        {
            var authenticator = new HttpAuthenticator(new NetworkCredential("Aladdin", "open sesame"), "/dir/index.html");

            var basic = (BasicAuthenticationDataProvider)authenticator.CreateAuthenticator("Basic realm=\"cam\"");
            Assert.Equal("Basic QWxhZGRpbjpvcGVuIHNlc2FtZQ==", basic.GetAuthorizationHeader(null));

            var digest = (DigestAuthenticator)authenticator.CreateAuthenticator(
                "Digest realm=\"testrealm@host.com\", qop=\"auth\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\"");
            Assert.Equal("testrealm@host.com", digest.Realm);
            Assert.Equal("dcd98b7102dd2f0e8b11d0f600bfb0c093", digest.Nonce);
            string first = digest.Authenticate("GET");
            Assert.StartsWith("Digest username=\"Aladdin\"", first);
            Assert.Contains("nc=00000001", first);
            Assert.Contains("nc=00000002", digest.Authenticate("GET"));

            // Only qop "auth" is spoken; a challenge without realm is refused.
            Assert.Throws<UnsupportedException>(() =>
                authenticator.CreateAuthenticator("Digest realm=\"r\", nonce=\"n\", qop=\"auth-int\""));
            Assert.Throws<ParsingException>(() => authenticator.CreateAuthenticator("Digest nonce=\"n\""));
        }

        [Fact]
        public void DigestChallengeReadsTheRtspCamerasWwwAuthenticateValue()
        {
#pragma warning disable 618
            var challenge = new DigestChallenge(
                "Digest realm=\"IP Camera\", nonce=\"4e8d\", qop=\"auth,auth-int\", opaque=\"5ccc\"", "admin");
#pragma warning restore 618

            Assert.Equal("IP Camera", challenge.Realm);
            Assert.Equal("4e8d", challenge.Nonce);
            Assert.Equal("auth", challenge.Qop);
            Assert.Equal("5ccc", challenge.Opaque);
        }

        [Fact]
        public void LogFacadeWritesToTheHostLogAndSkipsShutdownExceptions()
        {
            string folder = Path.Combine(Path.GetTempPath(), "basic-log-" + Guid.NewGuid().ToString("N"));
            LogFacade.LogManager = new McLogMgr(folder, "Cameras");

            LogFacade.LogErrorMessage("Connection lost", "cam 1");
            LogFacade.LogExceptionMessage(new Exception("outer", new ThreadInterruptedException()), "stopping");
            LogFacade.LogExceptionMessage(new InvalidOperationException("bad state"), "while reading");

            string log = File.ReadAllText(Path.Combine(folder, "Cameras.log"));
            Assert.Contains("ERROR Connection lost   cam 1", log);
            Assert.DoesNotContain("stopping", log);
            Assert.Contains("while reading", log);
            Assert.Contains("bad state", log);
        }

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            var copy = new byte[bytes.Length];
            System.Buffer.BlockCopy(bytes.Buffer, bytes.Offset, copy, 0, bytes.Length);
            return copy;
        }
            // A device serving several channels over one connection (its connection hooks stand in for the camera).
        public class LoopbackMultiChannelDevice : MultiChannelDevice
        {
            public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
            public readonly AutoResetEvent Stopped = new AutoResetEvent(false);

            protected override void OnInitialize() { lock (Log) Log.Add("init " + ConParams.Address); }
            protected override void OnConnectChannel(ChannelConfig channel) { lock (Log) Log.Add("connect " + channel.Index + " " + channel.ConnectionParameters.Login); }
            protected override void OnDisconnectChannel(ChannelConfig channel) { lock (Log) Log.Add("disconnect " + channel.Index); }
            protected override void OnStopped() { lock (Log) Log.Add("stopped"); Stopped.Set(); }
            public bool Holds(int index) { lock (syncRoot) return channels.Exists(c => c.Index == index); }
        }

        [Fact]
        public void MultiChannelDeviceOpensEachChannelOnceOverOneConnectionAndStopsAfterTheLast()
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:8000", 1, Guid.Empty, true, false, false, false,
                "admin", "pass", false, false, false, false,
                new System.Collections.Generic.Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var subParams = new SubStreamParameters(StreamTypes.Main);
            var key = new StreamKey(conParams.Id, StreamTypes.Main);

            var device = MultiChannelDeviceManager<LoopbackMultiChannelDevice>.GetDevice(key);
            Assert.Same(device, MultiChannelDeviceManager<LoopbackMultiChannelDevice>.GetDevice(key));

            var first = device.OpenChannel(1, conParams, subParams);
            Assert.True(SpinWait.SpinUntil(() => device.Holds(1), 5000));
            Assert.Same(conParams, first.ConnectionParameters);
            Assert.Same(first, device.OpenChannel(1, conParams, subParams));
            device.OpenChannel(2, conParams, subParams);
            Assert.True(SpinWait.SpinUntil(() => device.Holds(2), 5000));

            device.CloseChannel(1);
            device.CloseChannel(2);
            Assert.True(device.Stopped.WaitOne(5000));
            lock (device.Log)
            {
                Assert.Equal(new[] { "init 127.0.0.1:8000", "connect 1 admin", "connect 2 admin", "disconnect 1", "disconnect 2", "stopped" }, device.Log);
            }
        }
    }
}
