using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The SDP plug-in (SdpDevicePlugin, 134A74E8-...) loaded by the server's plug-in host with the ISAPI registrar
    // (CameraRegistrar.2.cs) its SDP-825 version 2 type goes through; a channel of that type made through the registry as
    // the server makes it, against stand-ins on 127.0.0.1 (StandInCameras' web camera, DevicePluginChannelTests' RTSP
    // camera).
    [Collection("LogFacade.LogManager")]
    public class StilSoftPluginTests
    {
        private static readonly Guid Sdp825Version2 = new Guid("D6431CFA-C9A3-43C1-AD9D-F03305D98397");

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's three types, the registrar's recorder type with the ISAPI archive's speeds, and its channel's main
        // stream: the RTSP path and port from the camera's ISAPI streaming channel list, the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheSdpTypesWhoseIsapiTypeStreamsItsChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "StilSoft SDP-823, SDP-825 version 1", "StilSoft SDP-825 version 2", "StilSoft SDP-849" },
                new[] { "A177E8A9-8788-4294-BFF6-954E84FC89C4", "D6431CFA-C9A3-43C1-AD9D-F03305D98397", "28CAB476-93F4-420B-9B63-039DBEE52AF6" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            var type = registry.DevTypes[Sdp825Version2];
            Assert.Equal(DeviceStorageType.DVR, type.StorageType);
            Assert.Equal(new[] { 0.25, 0.5, 1, 2, 4 }, type.ArchivePlaybackSpeeds);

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
                Id = Guid.NewGuid(), Name = "sdp", DevTypeId = Sdp825Version2, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
