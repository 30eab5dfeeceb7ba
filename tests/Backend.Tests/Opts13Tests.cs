using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part opts13: 006's RTSP streams on the built RtspFrameProvider that set their options through StreamOptions4 (the
    // base's RTSP client settings), against a stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class Opts13Tests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // An address without a port: the camera's RTSP port (554 in the stream) is the stand-in's, entered as the channel's
        // external RTSP port.
        private static ConnectionParameters Camera(TcpListener rtsp, string address)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "opts13-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false, false, false,
                address.Contains(":") ? new Dictionary<int, ExternalNetworkPortInfo>()
                    : new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                null, null, null, false, false, false);
        }

        private static string Describe(Func<TcpListener, string> address, Func<ConnectionParameters, CameraStreamBase> create)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            try
            {
                var driver = create(Camera(rtsp, address(rtsp)));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) return requests.Find(r => r.StartsWith("DESCRIBE"));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // A stand-in HTTP camera: answers each request (one a connection) with the body given.
        private static TcpListener HttpCamera(string body, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            lock (requests) requests.Add(head.ToString());
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        // RtspH264Provider (Axis): the RTSP port comes from the camera's Network_Set.cgi over HTTP; the main stream asks
        // for /3gpp there and hands on the key frame.
        [Fact]
        public void AxisH264StreamTakesTheRtspPortFromNetworkSet()
        {
            var requests = new List<string>();
            TcpListener http = null;
            try
            {
                var describe = Describe(rtsp =>
                {
                    http = HttpCamera("RTSPCmdPort=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
                    return "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port;
                }, c => new RtspH264Provider(c, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 }));
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/3gpp ", describe);
                lock (requests) Assert.StartsWith("GET /cgi-bin/Network_Set.cgi?portInfo_tag=get ", requests[0]);
            }
            finally
            {
                http?.Stop();
            }
        }

        // BrickcomSecondStreamProvider: the sub stream asks for /stream2 on the RTSP port, with the Brickcom player's
        // user agent, and hands on the key frame. The sub stream is the channel's alternative stream as the server makes
        // it (StreamTypes.Extra; session 31: the drivers' StreamTypes.Sub is its name, not a stream of its own).
        [Fact]
        public void BrickcomSecondStreamDescribesStream2WithTheBrickcomUserAgent()
        {
            var describe = Describe(rtsp => "127.0.0.1", c => new BrickcomSecondStreamProvider(c, new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 }));
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream2 ", describe);
            Assert.Contains("User-Agent: BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)\r\n", describe);
        }
    }
}
