using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part dev24y, session 19): PsiaStreamProvider, the PSIA cameras' RTSP video stream, on 003's
    // RtspFrameProvider, mapped as the PSIA plug-ins map it in a CameraService: its path and RTSP port are the ones the
    // camera's /PSIA/Streaming/channels list gives for the channel (stand-in web camera of DevRtspTests and
    // DevicePluginChannelTests' RTSP camera, both on 127.0.0.1, port 0).
    [Collection("LogFacade.LogManager")]
    public class Dev24yTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void MainStreamAsksForThePsiaChannelPathOnItsRtspPortAndHandsOnTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            // Channel 1's main stream is id 101 (channel, "0", stream index); 102 is its sub stream on another port.
            var pages = new Dictionary<string, string>
            {
                ["/PSIA/Streaming/channels"] = "<StreamingChannelList xmlns=\"urn:psialliance-org\">" +
                    "<StreamingChannel><id>102</id><Transport><rtspPortNo>1</rtspPortNo></Transport></StreamingChannel>" +
                    "<StreamingChannel><id>101</id><Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel>" +
                    "</StreamingChannelList>"
            };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24y-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } };
                var cameraService = new CameraService(conParams, subParams);
                cameraService.StreamProviderTypes[StreamTypeExtensions.ToPrimaryChannelType(StreamTypes.Main)] = typeof(PsiaStreamProvider);
                cameraService.StreamProviderTypes[StreamTypeExtensions.ToSecondaryChannelType(StreamTypes.Main)] = typeof(PsiaStreamProvider);
                var frames = new List<NewRawFrameEventArgs>();
                var server = (ICameraServiceProvider)cameraService;
                server.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                server.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = cameraService.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PsiaStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(server.Release, driver);
                }
                lock (webRequests)
                    Assert.Equal("GET /PSIA/Streaming/channels", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/PSIA/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
