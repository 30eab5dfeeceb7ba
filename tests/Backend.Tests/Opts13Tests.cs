using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

        // The camera's RTSP port (554 in the stream) is the stand-in's port, entered as the channel's external RTSP port.
        private static ConnectionParameters Camera(TcpListener rtsp)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "opts13-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                null, null, null, false, false, false);
        }

        private static string Describe(Func<ConnectionParameters, CameraStreamBase> create)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            try
            {
                var driver = create(Camera(rtsp));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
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

        // BrickcomSecondStreamProvider: the sub stream asks for /stream2 on the RTSP port, with the Brickcom player's
        // user agent, and hands on the key frame.
        [Fact]
        public void BrickcomSecondStreamDescribesStream2WithTheBrickcomUserAgent()
        {
            var describe = Describe(c => new BrickcomSecondStreamProvider(c, new SubStreamParameters(StreamTypes.Sub) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 }));
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream2 ", describe);
            Assert.Contains("User-Agent: BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)\r\n", describe);
        }
    }
}
