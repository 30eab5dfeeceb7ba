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
    // The BSP plug-in (006 MacroscopPlugin16.cs, F9330237-...) loaded by the server's plug-in host with its seven
    // types; a "BO,DO,DI)20" channel made through the registry as the server makes it: its main stream
    // (PortOverrideCameraService, on the built PSIA stream) takes the path from the camera's ISAPI streaming channel
    // list of DigitalOutputsControllerTests' stand-in web camera but plays it on the RTSP port 554 (here set to
    // DevicePluginChannelTests' stand-in RTSP camera), not on the port the list names.
    [Collection("LogFacade.LogManager")]
    public class BspPluginTests
    {
        private static readonly Guid BoDoDi20 = new Guid("AF187296-B201-4C28-9061-C5F11FBE178C");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void BspChannelPlaysTheIsapiChannelPathOnTheRtspPortNotTheListedOne()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "(B0,D0,DI)xx-(VF,NV)-01", "(BO,DI)xx-(FL,IR,POE)-0(2,3,4)", "BO,DO,DI)20-(FL,WA,WDR)-0(2,3)",
                    "DA-FL-07, DA-VF-35", "MPX5_4_2", "PTZ20-xxx-01", "PTZ20-xxx-02" },
                registry.DevTypes.Values.Where(t => t.DevTypeBrandName == "BSP").Select(t => t.DevTypeModelName).OrderBy(n => n, StringComparer.Ordinal));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"http://www.isapi.org/ver20/XMLSchema\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>1</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bsp", DevTypeId = BoDoDi20, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.Equal("PortOverrideCameraService", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/ISAPI/Streaming/channels/101 ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
