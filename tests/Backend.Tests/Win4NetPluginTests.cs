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
    // The Win4NET and Neovizus plug-ins (the classes of MideDor2017MacroscopSDK.cs, which stays out of the build, in
    // files of their own) loaded by the server's plug-in host; a Clebo-MD20 channel's main stream on its
    // PortOverrideStream: the ONVIF port read from the camera's getconfig CGI (a stand-in web camera), the stream URI
    // asked of the ONVIF service on that port (OnvifPluginTests' stand-in), its path read over RTSP
    // (DevicePluginChannelTests' camera) to the key frame; all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Win4NetPluginTests
    {
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheWin4NetAndNeovizusTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "Win4NET Clebo-MD20/MD20IR", "Neovizus  NVC-i120x, NVC-i130x" },
                new[] { "39820FE9-5FB3-4339-8764-8FD810CBE29B", "DB3673C2-76B9-4260-A950-E211A03A02AB" }
                    .Select(id => types[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
        }

        [Fact]
        public void Win4NetChannelStreamsFromTheOnvifPortItsConfigCgiGives()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var onvif = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            var cgiRequests = new List<string>();
            var config = StandInCameras.HttpCamera(path => "onvif_enable: 1\r\nonvif_service_port: " + ((IPEndPoint)onvif.LocalEndpoint).Port + "\r\n", cgiRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "win4net", DevTypeId = new Guid("39820FE9-5FB3-4339-8764-8FD810CBE29B"),
                Ip = "127.0.0.1:" + ((IPEndPoint)config.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                    IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000),
                    string.Join("|", cgiRequests.Concat(requests).Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                Assert.Equal("PortOverrideStream", driver.GetType().Name);
                lock (cgiRequests) Assert.StartsWith("GET /cgi-bin/getconfig.cgi?action=onvif ", cgiRequests[0]);
                lock (requests) Assert.Contains("<ProfileToken>p1</ProfileToken>", requests.Single(r => r.StartsWith("GetStreamUri ")));
                lock (rtspRequests) Assert.Contains("/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                onvif.Stop();
                config.Stop();
            }
        }
    }
}
