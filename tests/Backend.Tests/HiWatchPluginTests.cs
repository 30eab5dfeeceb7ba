using System;
using System.Collections.Generic;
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
    // The HiWatch plug-in (HiWatchPlugin.cs, 658C9FF8-...) loaded by the server's plug-in host: its recorder type
    // through the ISAPI recorder registration (DeviceTypeRegistration.2.cs), its camera type through the ISAPI camera
    // registrar (CameraRegistrar.2.cs); a camera channel made through the registry as the server makes it streams from
    // stand-ins on 127.0.0.1 (a web camera and DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class HiWatchPluginTests
    {
        private static readonly Guid HiWatchCamera = new Guid("F44C792C-649D-438F-A9B3-9548E882B44B");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void PluginHostRegistersTheHiWatchTypesWhoseCameraStreamsItsIsapiChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "HiWatch NVR DS-Series", "HiWatch DS-Ixxx" },
                new[] { new Guid("026FB1E6-6E14-4680-830A-8C7FA8C4EC13"), HiWatchCamera }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.Equal(DeviceStorageType.DVR, registry.DevTypes[new Guid("026FB1E6-6E14-4680-830A-8C7FA8C4EC13")].StorageType);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"http://www.isapi.org/ver20/XMLSchema\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "hiwatch", DevTypeId = HiWatchCamera, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/ISAPI/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The camera type's metadata channel (VeldeDorMetadataChannel in its event slot) is offered whatever video format the
        // channel is set to: each of the type's media streams lists the event stream.
        [Fact]
        public void HiWatchCameraTypeOffersItsEventStreamWithEachVideoFormat()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("VeldeDorMetadataChannel", ((CameraService)registry.DevTypes[HiWatchCamera].GetCameraService(
                AvtechPluginTests.Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>()),
                new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } })).StreamClasses[ChannelStreamTypes.Event].Name);
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.H264, VideoStreamFormats.H265 }.OrderBy(f => f),
                registry.RtfrReferences[HiWatchCamera].Where(r => (r.Value.Capabilities.SupportedStreamTypes & ChannelStreamTypes.Event) != 0).Select(r => r.Key).OrderBy(f => f));
        }
    }
}
