using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part misc27a, session 27): the first commit's own drivers joined to the plug-ins that name them in
    // place of an alias to another class, each streamed through the plug-in as the server's plug-in host registers it,
    // from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27MiscATests
    {
        // Panasonic iPro (MacroscopPlugin11), H.264: RtspFrameProvider.2.cs's iPro stream (IProRtspFrameProvider) takes the
        // camera's UID from its web port, publishes it for the channel's sound out, and streams /MediaInput/h264/stream_1
        // on the channel's RTSP port.
        [Fact]
        public void IProChannelStreamsTheMediaInputPathAndPublishesTheCamerasUidThroughTheFirstCommitsRtspFrameProvider()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => path.StartsWith("/cgi-bin/getuid") ? "UID=4f2a9c\r\n" : "", webRequests);
            try
            {
                int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "wv-s1531", DevTypeId = new Guid("E276C8AF-82EB-4525-86AF-61DF145D730F"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<IProRtspFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    Assert.Equal("4f2a9c", Basic.Deprecated.SharedPlace.SharedPlace<Guid, string>.SafeContainer.GetValue(channel.Id, 0));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/getuid?FILE=1&vcodec=jpeg ", webRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/MediaInput/h264/stream_1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
