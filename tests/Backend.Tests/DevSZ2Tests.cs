using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issues 24, 31), part devSZ2 (session 15): files S-Z and other signs directly in 006_MideDor/src: the
    // drivers against stand-in cameras on 127.0.0.1, the parsers on a camera's real answers.
    public class DevSZ2Tests
    {
        private static ConnectionParameters Camera(string address)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera's web server on loopback: answers each request by its path (404 for others), reading the body a
        // request gives; every request is kept as "METHOD path".
        private static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            client.ReceiveTimeout = 10000;
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                            for (int i = 0; i < length; i++)
                                stream.ReadByte();
                            var parts = lines[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string body;
                            var status = pages.TryGetValue(parts[1], out body) ? "200 OK" : "404 Not Found";
                            body = body ?? string.Empty;
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/xml\r\nContent-Length: " +
                                body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void SdpDescriptionParser2ReadsTheMpeg4ConfigOfTheVideoAndTheAacModeOfTheAudioOfTheDescribe()
        {
            const string config = "000001B001000001B58913000001000000012000C48D8800F50A04169463000001B24C61766335322E3132332E30";
            var parser = new SdpDescriptionParser2 { RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/mpeg4/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=MPEG-4 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=" + config + "\r\n" +
                "a=control:rtsp://127.0.0.1/mpeg4/track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;profile-level-id=15;mode=AAC-hbr;config=1408;sizeLength=13;indexLength=3;indexDeltaLength=3\r\n" +
                "a=control:rtsp://127.0.0.1/mpeg4/track2\r\n", false));

            Assert.Equal("rtsp://127.0.0.1/mpeg4/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("rtsp://127.0.0.1/mpeg4/track1", parser.VideoControlUrl);
            Assert.Equal(Enumerable.Range(0, config.Length / 2).Select(i => Convert.ToByte(config.Substring(i * 2, 2), 16)).ToArray(), parser.ConfigBytes);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.AudioTrackUrl);
            // The audio decoder's descriptor: the codec name's length, the name, then what follows the AAC mode.
            Assert.Equal(BitConverter.GetBytes(9).Concat(Encoding.UTF8.GetBytes("MPEGAudio" + "config=1408;sizelength=13;indexlength=3;indexdeltalength=3")).ToArray(),
                parser.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);
        }

        [Fact]
        public void TwoWayAudioControllerReadsTheCamerasChannelAndCodecAndOpensTheChannelOnlyWhenItIsOff()
        {
            const string channels = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><TwoWayAudioChannelList version=\"1.0\" " +
                "xmlns=\"http://www.psialliance.org/ver10.0\"><TwoWayAudioChannel><id>2</id><enabled>false</enabled>" +
                "<audioCompressionType>G.726</audioCompressionType></TwoWayAudioChannel></TwoWayAudioChannelList>";
            const string channel = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><TwoWayAudioChannel version=\"1.0\" " +
                "xmlns=\"http://www.psialliance.org/ver10.0\"><id>2</id><enabled>false</enabled>" +
                "<audioCompressionType>G.726</audioCompressionType></TwoWayAudioChannel>";
            var pages = new Dictionary<string, string>
            {
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels", channels },
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels/2", channel },
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels/2/open", "<ResponseStatus/>" },
            };
            var requests = new List<string>();
            var camera = HttpCamera(pages, requests);
            try
            {
                var controller = new TwoWayAudioController(Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));

                var codec = Assert.IsType<G726OutputSoundCodec>(controller.GetOutputSoundCodec());
                Assert.Equal(GBitOrder.BigEndian, codec.BitOrder);
                Assert.Equal("2", controller.ChannelId);

                controller.SetAudioEnabled(false); // already off: only read
                controller.SetAudioEnabled(true);

                lock (requests)
                    Assert.Equal(new[]
                    {
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels/2",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels/2",
                        "POST /PSIA/Custom/SelfExt/TwoWayAudio/channels/2/open",
                    }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void UdpAudioUplinkSendsTheSoundToTheCamerasAudioPortInPiecesOfTwoHundredBytes()
        {
            // The uplink sends to the camera's port 5432 (fixed by its protocol): the stand-in camera listens on a loopback
            // address of its own, so the port is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devsz2-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
                var uplink = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("UdpAudioUplink", true),
                    Camera(address.ToString()), new SubStreamParameters(StreamTypes.Main));
                var connected = new ManualResetEventSlim();
                uplink.Connected += (sender, args) => connected.Set();
                byte[] sound = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();
                try
                {
                    uplink.StartSessionInternal();
                    Assert.True(connected.Wait(20000));
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        uplink.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(200).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(200).Take(200).ToArray(), camera.Receive(ref from));
                }
                finally
                {
                    LiveStreamStop.Await(uplink.StopSessionInternal, uplink);
                }
            }
            finally
            {
                camera.Close();
            }
        }

        // A camera's answers to DESCRIBE (H.264 video and G.726 audio) and to SETUP over TCP.
        private const string Describe =
            "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/live1.sdp/\r\nContent-Type: application/sdp\r\n" +
            "Content-Length: 420\r\n\r\n" +
            "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\n" +
            "m=video 0 RTP/AVP 96\r\nb=AS:4000\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001f;sprop-parameter-sets=Z0IAH5WoFAFuQA==,aM48gA==\r\n" +
            "a=control:rtsp://127.0.0.1:554/live1.sdp/track1\r\n" +
            "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:rtsp://127.0.0.1:554/live1.sdp/track2\r\n";

        [Fact]
        public void SdpResponseParser2ReadsTheTracksParameterSetsAndAudioCodecOfTheDescribeAndTheSessionOfTheSetup()
        {
            var parser = new SdpResponseParser2 { RequestedStreamType = MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(Describe, false));

            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/track1", parser.VideoControlUrl);
            Assert.Equal("track1", parser.VideoTrackUrl);
            var startCode = new byte[] { 0, 0, 0, 1 };
            Assert.Equal(startCode.Concat(Convert.FromBase64String("Z0IAH5WoFAFuQA==")).ToArray(), parser.VideoSpsBytes);
            Assert.Equal(startCode.Concat(Convert.FromBase64String("aM48gA==")).ToArray(), parser.VideoPpsBytes);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("rtsp://127.0.0.1:554/live1.sdp/track2", parser.AudioControlUrl);
            Assert.Equal("track2", parser.AudioTrackUrl);
            // The audio decoder's descriptor: the codec name's length, the name, then the rate of "G726-32".
            Assert.Equal(BitConverter.GetBytes(4).Concat(Encoding.UTF8.GetBytes("G726" + "32")).ToArray(), parser.AudioCodecConfig);
            Assert.Equal(MideDor.DevCon.CNB.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.NegotiatedStreamType);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 4F21A6C3;timeout=60\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", false));
            Assert.Equal("4F21A6C3", parser.SessionId.Trim());
            Assert.Equal(60, parser.SessionTimeout);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
            Assert.False(parser.ParseSetupResponse("RTSP/1.0 454 Session Not Found\r\nCSeq: 4\r\n\r\n", false));
        }
    }
}
