using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Sateko and Vidatec plug-ins (006 SatekoCameraPlugin.cs) loaded by
    // the server's plug-in host, and a Sateko channel's main stream played through BersanMjpegStreamProvider from a
    // stand-in RTSP camera on 127.0.0.1 (DevicePluginChannelTests' camera, the driver's port 37777 pointed at it).
    [Collection("LogFacade.LogManager")]
    public class SatekoPluginTests
    {
        private static readonly Guid Sateko = new Guid(SatekoCameraPlugin.DeviceTypeGuidText);

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheSatekoAndVidatecTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sateko ST-CI-400(2,3)-1(3,4)-D", registry.DevTypes[Sateko].DevTypeBrandName + " " + registry.DevTypes[Sateko].DevTypeModelName);
            var vidatec = new Guid(VidatecCameraPlugin.DeviceTypeGuidText);
            Assert.Equal("Vidatec AM-NC104(D,N)", registry.DevTypes[vidatec].DevTypeBrandName + " " + registry.DevTypes[vidatec].DevTypeModelName);
            Assert.True(registry.RtfrReferences[vidatec].ContainsKey(VideoStreamFormats.H264));
        }

        // The main MPEG-4 stream asks /cam/realmonitor?channel=1&subtype=0 on the camera's TCP port; its I-VOP handed on.
        [Fact]
        public void SatekoChannelStreamsTheMainSubtype()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, Vop, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sateko", DevTypeId = Sateko, Ip = "127.0.0.1:" + rtspPort,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 37777, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<BersanMjpegStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
            lock (rtspRequests)
                Assert.Contains(":" + rtspPort + "/cam/realmonitor?channel=1&subtype=0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
