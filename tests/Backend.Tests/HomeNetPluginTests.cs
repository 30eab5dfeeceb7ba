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
    // The HomeNet plug-in (006 MacroscopPlugin6.cs) loaded by the server's plug-in host with its K200 and 2300 types,
    // and a 2300 channel's main H.264 stream played through BersanMjpegStreamProvider from a stand-in RTSP camera on
    // 127.0.0.1 (the driver's port 37777 pointed at it).
    [Collection("LogFacade.LogManager")]
    public class HomeNetPluginTests
    {
        private static readonly Guid Model2300 = new Guid(MacroscopPlugin6.Model2300DeviceGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void PluginHostRegistersTheHomeNetTypesWhose2300ChannelStreamsTheMainSubtype()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "HomeNet K200", "HomeNet 2300" },
                new[] { new Guid(MacroscopPlugin6.K200DeviceGuid), Model2300 }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "homenet", DevTypeId = Model2300, Ip = "127.0.0.1:" + rtspPort,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 37777, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<BersanMjpegStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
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
