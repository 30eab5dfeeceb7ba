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
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The GallaDor plug-in (GallaDorPlugin) loaded by the server's plug-in host: its types registered, and channels of
    // them made through the registry as the server makes them. The SimpleIP's main stream (PrimaryRtspStreamSource on
    // 003's RtspFrameProvider) reads the RTSP port from a stand-in web camera's settings page and plays the video of
    // DevicePluginChannelTests' stand-in RTSP camera; the IR-IP2's plays that camera on its mapped port; all on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class GallaDorPluginTests
    {
        private static readonly Guid SimpleIp = new Guid("D426DF8B-FD76-4CD5-8A16-E02EC608C3EB");

        private static readonly Guid IrIp2 = new Guid("6BA8F16C-F863-453D-A83D-9D72D63D941F");

        [Fact]
        public void ServersPluginHostRegistersTheGallaDorTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("GallaDor V06.00.18.02", registry.DevTypes[SimpleIp].DevTypeBrandName + " " + registry.DevTypes[SimpleIp].DevTypeModelName);
            Assert.Equal("GallaDor IR-IP2", registry.DevTypes[IrIp2].DevTypeBrandName + " " + registry.DevTypes[IrIp2].DevTypeModelName);
            Assert.NotNull(registry.DevTypes[SimpleIp].GetDiscoveryKit());
        }

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        internal static void Stream(SecChannel chDef, Type driverType, List<string> requests, Type frameType)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType(frameType, frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
        }

        // The SimpleIP's MPEG-4 main stream reads the camera's RTSP port from /content/advc.asp, then plays
        // /0/<login>:<password>/main on it and hands on the key frame.
        [Fact]
        public void SimpleIpChannelPlaysTheMainPathOnThePortOfTheCamerasSettingsPage()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/content/advc.asp" ? "var httpport = 80;\r\nvar rtspport = " + rtspPort + ";\r\n" : "", webRequests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "gallador", DevTypeId = SimpleIp, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(PrimaryRtspStreamSource), rtspRequests, typeof(Gardalor.Frames.Video.RawMPEG4IFrame));
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("GET /content/advc.asp ", webRequests[0]);
            lock (rtspRequests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/0/admin:secret/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The IR-IP2's MPEG-4 stream (GallaDorFormatThreeHandler) plays the format's path /3 on the camera's
        // RTSP port 554, mapped to the stand-in's port as a user maps it.
        [Fact]
        public void IrIp2ChannelPlaysItsFormatsPath()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, requests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "irip2", DevTypeId = IrIp2, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(GallaDorFormatThreeHandler), requests, typeof(Gardalor.Frames.Video.RawMPEG4IFrame));
            }
            finally
            {
                rtsp.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/3 ", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
