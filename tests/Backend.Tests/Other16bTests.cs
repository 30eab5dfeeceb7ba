using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Files M-Z of 006_MideDor/src (issues 24, 29-31), part other16b (session 12): the SDP track parsers, each
    // on the DESCRIBE answer its camera sends.
    [Collection("LogFacade.LogManager")]
    public class Other16bTests
    {
        // A stand-in camera: answers each request with the reply its path maps to (404 for others), one request a
        // connection, and notes "METHOD path".
        private static TcpListener Camera(List<string> requests, Dictionary<string, string> replies)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) s.ReadByte();
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string body;
                            string status = replies.TryGetValue(parts[1], out body) ? "200 OK" : "404 Not Found";
                            body = body ?? "";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // PanoramicModeResolver (the Axis panoramic cameras' view area for the stream URI): a view area named by the
        // configured mode and enabled on the camera gives its 1-based number, a disabled one the default "1", and a quad
        // camera the "quad" source.
        [Fact]
        public void PanoramicModeResolverPicksTheEnabledViewAreaOfTheCamera()
        {
            var resolve = typeof(PanoramicMode).Assembly.GetType("PanoramicModeResolver")
                .GetMethod("GetPanoramicMode", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            const string parameters = "root.Image.I0.Name=Overview\nroot.Image.I0.Enabled=yes\n" +
                                      "root.Image.I1.Name=View Area 1\nroot.Image.I1.Enabled=no\n" +
                                      "root.Image.I2.Name=Panorama\nroot.Image.I2.Enabled=yes\n";

            Assert.Equal("3", resolve.Invoke(null, new object[] { new PanoramicMode("Panorama"), parameters }));
            Assert.Equal("1", resolve.Invoke(null, new object[] { new PanoramicMode("VIEWAREA1"), parameters }));
            Assert.Equal("quad", resolve.Invoke(null, new object[] { new PanoramicMode("Quad"), "root.Image.Source=quad\n" + parameters }));
        }

        // IsapiAudioChannelClient (TwoWayAudioDataSender.cs, the two-way audio of the ISAPI cameras): the codec comes
        // from the channel list, the channel id from its first <id>, and "open" is sent only while the channel is off.
        [Fact]
        public void IsapiAudioChannelClientPicksCodecAndOpensOnlyADisabledChannel()
        {
            const string list = "/ISAPI/System/TwoWayAudio/channels";
            var requests = new List<string>();
            var replies = new Dictionary<string, string>
            {
                { list, "<TwoWayAudioChannelList xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><TwoWayAudioChannel><id>2</id>" +
                        "<enabled>false</enabled><audioCompressionType>G.711ulaw</audioCompressionType></TwoWayAudioChannel></TwoWayAudioChannelList>" },
                { list + "/2", "<TwoWayAudioChannel><id>2</id><enabled>false</enabled></TwoWayAudioChannel>" },
                { list + "/2/open", "" },
            };
            var camera = Camera(requests, replies);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "admin", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var client = new IsapiAudioChannelClient(conParams);

                Assert.IsType<G711UOutputSoundCodec>(client.GetOutputSoundCodec());
                Assert.Equal("2", client.ChannelId);
                client.SetAudioTransmissionEnabled(false);
                client.SetAudioTransmissionEnabled(true);

                lock (requests)
                    Assert.Equal(new[] { "GET " + list, "GET " + list, "GET " + list + "/2", "GET " + list + "/2", "PUT " + list + "/2/open" }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        private const string H264Sdp =
            "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=Media\r\nt=0 0\r\n" +
            "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=420029;sprop-parameter-sets=Z0IAKeKQFAe2AtwEBAaQeJEV,aM48gA==\r\n" +
            "a=control:trackID=1\r\n" +
            "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";

        // Reads the audio config as the parsers lay it out: a 4-byte length, the format name, then its parameter.
        private static string[] Config(byte[] bytes)
        {
            var reader = new BinaryReader(new MemoryStream(bytes));
            var length = reader.ReadInt32();
            var name = Encoding.ASCII.GetString(reader.ReadBytes(length));
            var rest = Encoding.ASCII.GetString(reader.ReadBytes(bytes.Length - 4 - length));
            return new[] { name, rest };
        }

        [Fact]
        public void SdpTrackParser3_ReadsH264ParameterSetsAndG726Audio()
        {
            var parser = new SdpTrackParser3 { PrimaryStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.TrySendRequest(H264Sdp, false));

            Assert.Equal(96, parser.DefaultPayloadType);
            Assert.Equal(97, parser.AlternatePayloadType);
            Assert.Equal("trackID=1", parser.SessionId);
            Assert.Equal("trackID=2", parser.UserName);
            var sps = Convert.FromBase64String("Z0IAKeKQFAe2AtwEBAaQeJEV");
            Assert.Equal(sps, parser.SpsParameterSet.Skip(parser.SpsParameterSet.Length - sps.Length).ToArray());
            Assert.Equal(new byte[] { 0x68, 0xCE, 0x3C, 0x80 }, parser.PpsParameterSet.Skip(parser.PpsParameterSet.Length - 4).ToArray());
            Assert.Equal(new[] { "adsADPCM", "32" }, Config(parser.ConfigBytes));
            Assert.Equal(RtspStreamType.VideoAndAudio, parser.SecondaryStreamType);
        }

        [Fact]
        public void SdpVideoTrackParser_VideoOnlyRequestSkipsTheAudioSection()
        {
            var parser = new SdpVideoTrackParser { PrimaryStreamType = RtspStreamType.VideoOnly };

            Assert.True(parser.TrySendRequest(H264Sdp, false));

            Assert.Equal(96, parser.DefaultPayloadType);
            Assert.Equal("trackID=1", parser.SessionId);
            Assert.Null(parser.ConfigBytes);
            Assert.Equal(RtspStreamType.VideoOnly, parser.SecondaryStreamType);
        }

        [Fact]
        public void SdpConfigTrackParser_DecodesHexConfigAndRefusesSdpWithoutOne()
        {
            const string mpeg4Sdp =
                "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                "a=fmtp:96 profile-level-id=1;config=000001B0F5000001B509;\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n";
            var parser = new SdpConfigTrackParser { PrimaryStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.TrySendRequest(mpeg4Sdp, false));

            Assert.Equal(29, parser.ConfigBytes2.Length);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xB0, 0xF5, 0x00, 0x00, 0x01, 0xB5, 0x09 }, parser.ConfigBytes2.Take(10).ToArray());
            Assert.Equal(0, parser.AlternatePayloadType);
            Assert.Equal("G711U", Config(parser.ConfigBytes)[0]);
            Assert.False(new SdpConfigTrackParser().TrySendRequest(H264Sdp, false));
        }
    }
}
