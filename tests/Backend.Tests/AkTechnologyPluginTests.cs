using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The AK Technology camera plug-in (one of 006's top-level files), loaded by the server's plug-in host: a channel of
    // its type made through the registry, its RTSP driver streaming from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class AkTechnologyPluginTests
    {
        // RTSP: the AK Technology type's AkSubStream asks for /0 for the main stream, on the RTSP port saved with the
        // channel, and hands the camera's H.264 key frame to the server's main stream.
        [Fact]
        public void AkTechnologyChannelStreamsTheRtspCamerasMainStream()
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspUnitsCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var cameraService = DevicePluginChannelTests.Channel(new Guid("D827694F-8627-4E47-BBC6-CA668BF7A151"), VideoStreamFormats.H264,
                new Dictionary<int, int> { { 554, ((IPEndPoint)camera.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = DevicePluginChannelTests.FirstMainFrame(cameraService, out driver);
                Assert.Equal("AkSubStream", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
