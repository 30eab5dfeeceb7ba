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
    // The Aver plug-in (006 MacroscopPlugin9.cs) loaded by the server's plug-in host with its two types, and channels
    // made through the registry as the server makes them, against stand-in cameras on 127.0.0.1: the discoverable
    // type's H.264 (the RTSP AxisRtspMotionStream: the RTSP port read off param.cgi, media.amp played on it) and an
    // FB2028-T1 channel's main H.264 stream played through LiveMediaStream (the driver's port 554 pointed at the
    // stand-in RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class AverPluginTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // Aver SF1311H-C (discoverable type), H.264: the RTSP port read off param.cgi, media.amp asked over RTSP on it.
        [Fact]
        public void AverDiscoverableH264ChannelPlaysMediaAmpOnTheCamerasRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => "root.Network.RTSP.Port=" + rtspPort + "\r\n", webRequests);
            var cameraService = AxisPluginTests.Channel(new Guid(MacroscopPlugin9.DiscoveryDeviceTypeId), ((IPEndPoint)camera.LocalEndpoint).Port);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<AxisRtspMotionStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", AxisPluginTests.Copy(webRequests).Concat(AxisPluginTests.Copy(rtspRequests))));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            Assert.StartsWith("GET /axis-cgi/param.cgi?action=list ", AxisPluginTests.Copy(webRequests)[0]);
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + @"/axis-media/media\.amp\?videocodec=h264",
                AxisPluginTests.Copy(rtspRequests).First(r => r.StartsWith("DESCRIBE")));
        }

        private static readonly Guid FbType = new Guid(MacroscopPlugin9.FbDeviceTypeId);

        [Fact]
        public void PluginHostRegistersTheAverTypesWhoseFbChannelStreamsTheFirstLiveStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Aver SF1311H-C", "Aver FB2028-T1" },
                new[] { new Guid(MacroscopPlugin9.DiscoveryDeviceTypeId), FbType }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "aver", DevTypeId = FbType, Ip = "127.0.0.1",
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<LiveMediaStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
            lock (rtspRequests)
                Assert.Contains(":" + rtspPort + "/live_st1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
