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
    // The Aebell plug-in (006 AebellDevicePlugin.cs, class AebellDevicePlugin) loaded by the server's plug-in host: its six
    // models, and a BL-E800PCB-HD13-18 channel played through the vendor's RTSP stream (PsiaMpeg4Stream2, /mpeg4 on 554)
    // from DevicePluginChannelTests' RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class AebellPluginTests
    {
        [Fact]
        public void ServersPluginHostRegistersTheSixAebellModels()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var names = new[] { AebellDevicePlugin.Hd1318TypeGuid, AebellDevicePlugin.E800HC20TypeGuid, AebellDevicePlugin.E701TypeGuid,
                AebellDevicePlugin.HC2020TypeGuid, AebellDevicePlugin.Dvr410TypeGuid, AebellDevicePlugin.E800PcbHc2020TypeGuid }
                .Select(g => types[new Guid(g)].DevTypeBrandName + " " + types[new Guid(g)].DevTypeModelName);
            Assert.Equal(new[] { "Aebell BL-E800PCB-HD13-18", "Aebell BL-E800H-C20", "Aebell BL-E701F, E704FD, E712FD",
                "Aebell HC20-20", "Aebell BL-DVR-410-4D", "Aebell BL-E800PCB-HC20-20" }, names.ToArray());
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The HD13-18's H.264 main stream is played from /mpeg4 on the camera's RTSP port; its key frame is handed on.
        [Fact]
        public void Hd1318ChannelPlaysMpeg4PathOverRtsp()
        {
            var type = new Guid(AebellDevicePlugin.Hd1318TypeGuid);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "aebell", DevTypeId = type, Ip = "127.0.0.1",
                Login = "admin", Password = "123456",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                Assert.IsType<PsiaMpeg4Stream2>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/mpeg4 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }
    }
}
