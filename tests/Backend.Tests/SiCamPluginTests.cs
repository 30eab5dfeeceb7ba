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
    // The Si-Cam plug-in (SibUsPlugin) loaded by the server's plug-in host; its SC-DSxxx channel made through the registry
    // as the server makes it, the main stream (SiCamSubStream, the built Beward RTSP stream RtspStreamProviderPrimary)
    // asking the RTSP port of a stand-in web camera and playing DevicePluginChannelTests' stand-in RTSP camera on that
    // port, all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SiCamPluginTests
    {
        private static readonly Guid Dual = new Guid("47D28849-40F0-4E71-96C3-4A51F35ACD70");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheSiCamTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Si-Cam SC-DSxxx", types[Dual].DevTypeBrandName + " " + types[Dual].DevTypeModelName);
            Assert.Equal("SC-Dxxx", types[new Guid("13B1A3FD-DF5C-4C74-BD60-589F57924D6D")].DevTypeModelName);
        }

        // An H.264 main stream: the RTSP port asked of /cgi-bin/rtsp_cgi, then /av0_0 played there; its key frame handed on.
        [Fact]
        public void DualChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sicam", DevTypeId = Dual, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RtspStreamProviderPrimary>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("GET /cgi-bin/rtsp_cgi?action=get&user=admin&pwd=secret ", webRequests[0]);
            lock (rtspRequests)
                Assert.Contains("/av0_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
