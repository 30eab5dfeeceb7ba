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
    // Issues 24, 29-31 (part devPlug80, session 23): the NOVIcam plug-in (006 NoviCamPlugin.cs, 832E1BEF-...) loaded by the
    // server's plug-in host; a channel of its "Pro xxxx" type made through the registry as the server makes it, against
    // DevPlug16Tests' stand-ins on 127.0.0.1 (the web camera of MideDorPartHTests, the RTSP camera of DevicePluginChannelTests).
    [Collection("LogFacade.LogManager")]
    public class DevPlug80Tests
    {
        private static readonly Guid ProXxxx = new Guid("D2EE4A92-9974-4835-BD6A-009A9703C59C");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's four types (the HiSilicon one through AkTechnologyPlugin's registration), the Pro Nxxxx type's
        // camera archive, and the Pro xxxx channel's main stream: the RTSP path and port from the camera's ISAPI streaming
        // channel list, the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheNoviCamTypesWhoseProChannelStreamsTheCamerasH264()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "NOVIcam IP-series", "NOVIcam Pro Nxxxx", "NOVIcam Pro xxxx", "NOVIcam BASIC 3x, 5x (HiSilicon)" },
                new[] { "34EBCA38-B096-4539-91B6-EC05B9FB5733", "8811E4C3-D76D-414C-AA92-19D0BD72AD3E", "D2EE4A92-9974-4835-BD6A-009A9703C59C", "4DA82E61-383C-451A-8F25-F14FA4D63DBA" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.Equal(DeviceStorageType.OnDevice, registry.DevTypes[new Guid("8811E4C3-D76D-414C-AA92-19D0BD72AD3E")].StorageType);
            Assert.True(new HashSet<VideoStreamFormats> { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.Mjpeg }
                .SetEquals(registry.RtfrReferences[ProXxxx].Keys));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"http://www.isapi.org/ver20/XMLSchema\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "novicam", DevTypeId = ProXxxx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                Assert.IsType<SoundSubStreamProvider>(driver);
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
    }
}
