using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Bolid plug-in (006 BolidPlugin.cs) loaded by the server's plug-in host, registering its type through the
    // Belravio Melnonex-clone registration (CameraRegistration); a Bolid VCI channel made through the registry as the
    // server makes it streams its main stream over RTSP (RealMonitorStreamProvider) from DevicePluginChannelTests' RTSP
    // camera, its 554 mapped to the stand-in's port; its outputs are read from ZavioPluginTests' web camera. All on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class BolidPluginTests
    {
        private static readonly Guid BolidVci = new Guid("48E7568F-B1CD-4447-B1FC-A22BF6E9C285");

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static SecChannel Channel(Guid devType, string ip, int rtspPort)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = devType, Ip = ip, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        // Bolid VCI: registered with its three formats; its main stream asks the realmonitor path of channel 1 (the
        // channel's 0 sent as 1), subtype 0, and hands the camera's H.264 key frame to SubStreamA.
        [Fact]
        public void BolidVciChannelStreamsTheRealmonitorPathOfItsMainStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Bolid VCI", registry.DevTypes[BolidVci].DevTypeBrandName + " " + registry.DevTypes[BolidVci].DevTypeModelName);
            Assert.True(registry.RtfrReferences[BolidVci].ContainsKey(VideoStreamFormats.H264));
            Assert.True(registry.RtfrReferences[BolidVci].ContainsKey(VideoStreamFormats.MPEG4));

            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(Channel(BolidVci, "127.0.0.1", ((IPEndPoint)rtsp.LocalEndpoint).Port));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RealMonitorStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=1&subtype=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The VCI's outputs (DigitalOutputsProvider): their count read once from the alarm CGI, their states split from
        // the mask the camera gives, lowest bit first.
        [Fact]
        public void BolidVciOutputsAreSplitFromTheCamerasStatesMask()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/alarm.cgi?action=getOutSlots", "result=3\r\n" }, { "/cgi-bin/alarm.cgi?action=getOutStates", "result=6\r\n" }
            }, requests);
            try
            {
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(Channel(BolidVci, "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 554));
                var outputs = cameraService.DigitalOutputsController;
                outputs.Reinitialization();
                Assert.Equal(3, outputs.GetCapabilities().OutputsCount);
                Assert.Equal(new[] { 0, 1, 1 }, outputs.GetOutputsStates().Select(p => p.Value).ToArray());
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
