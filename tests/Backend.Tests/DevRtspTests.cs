using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 31, 24), part devRtsp (session 16): the drivers that waited on part devSZ3's RtspUrlBuilder and
    // StreamInfoReader: RtspFrameProvider3 streaming from a stand-in camera on 127.0.0.1, MideDor's
    // DeviceCapabilitiesProvider2 reading a stand-in camera's stream ids.
    [Collection("LogFacade.LogManager")] // the camera's HTTP client logs through the host's log manager
    public class DevRtspTests
    {
        private static ConnectionParameters Camera(int port)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera's web interface on loopback: answers a GET of a path it knows with that page, others with 404; every
        // request line is kept as "METHOD path".
        internal static TcpListener WebCamera(Dictionary<string, string> pages, List<string> requests)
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
                            var parts = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string page;
                            var status = pages.TryGetValue(parts[1], out page) ? "200 OK" : "404 Not Found";
                            page = page ?? "no";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " +
                                page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // RtspFrameProvider3, mapped to the channel's video as the Zavio plug-in (MacroscopPlugin23.cs) maps it: before
        // connecting it reads the camera's RTSP parameters; a page with the port and no media path gives the codec's path.
        [Fact]
        public void RtspFrameProvider3StreamsTheCodecsPathOnThePortTheCamerasRtspParametersGive()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var annexB = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            var keyFrame = new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
            const string page = "/cgi-bin/operator/param?action=list&group=General.Network.RTSP";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, keyFrame, rtspRequests);
            var webRequests = new List<string>();
            var web = WebCamera(new Dictionary<string, string>
            {
                { page, "root.General.Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" },
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                PluginFactory.GetDeviceRegistry(); // the plug-in host the streams take their memory from
                var service = new CameraService(Camera(((IPEndPoint)web.LocalEndpoint).Port),
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
                var frames = new List<NewRawFrameEventArgs>();
                service.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                service.StartStream(ChannelStreamTypes.Primary);
                var driver = service.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspFrameProvider3>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(service.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.Equal("GET " + page, webRequests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/video\.h264 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // MideDor's DeviceCapabilitiesProvider2 (set on the camera service by the out PluginRegistrar.cs): the capabilities
        // are the ids of the streams the camera's LAPI answer has enabled, read off the caller's thread.
        [Fact]
        public void DeviceCapabilitiesProvider2GivesTheIdsOfTheCamerasEnabledStreams()
        {
            const string path = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
            const string answer = "{\"Response\":{\"ResponseURL\":\"/LAPI/V1.0/Channel/0/Media/VideoEncode\",\"ResponseCode\":0," +
                "\"ResponseString\":\"Succeed\",\"Data\":{\"Num\":3,\"VideoEncoderCfg\":[" +
                "{\"StreamID\":0,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":13,\"Resolution\":{\"Width\":2560,\"Height\":1440}}}," +
                "{\"StreamID\":1,\"VideoStreamCfg\":{\"IsEnable\":0,\"EncodeFmt\":6,\"Resolution\":{\"Width\":720,\"Height\":576}}}," +
                "{\"StreamID\":2,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":3,\"Resolution\":{\"Width\":352,\"Height\":288}}}]}}}";
            var requests = new List<string>();
            var camera = WebCamera(new Dictionary<string, string> { { path, answer } }, requests);
            try
            {
                var conParams = Camera(((IPEndPoint)camera.LocalEndpoint).Port);
                var service = new CameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.CapabilitiesProvider = new MideDor.DeviceCapabilitiesProvider2(conParams);
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    service.CapabilitiesProvider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = service.CapabilitiesProvider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal(new[] { "0", "2" }, capabilities.StreamNames);
                lock (requests) Assert.Equal(new[] { "GET " + path }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
