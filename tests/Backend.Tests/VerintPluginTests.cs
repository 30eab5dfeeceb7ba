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
    // The Verint plug-in (MacroscopPlugin7) loaded by the server's plug-in
    // host; its S5xxx type's main stream (VivotekRtpFramePlayer, on the built RtspFrameProvider) made through the registry
    // as the server makes it, against a stand-in web camera and DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class VerintPluginTests
    {
        private static readonly Guid S5 = new Guid("96F5D17B-A349-4FC9-A152-59E31B17773B");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers both types; an S5xxx channel reads the RTSP port and the first stream's access name off the
        // camera's getparam.cgi, plays that path on that port and hands on the key frame.
        [Fact]
        public void VerintChannelPlaysTheStreamTheCameraNamesOnItsRtspPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Verint S5xxx Series", registry.DevTypes[S5].DevTypeBrandName + " " + registry.DevTypes[S5].DevTypeModelName);
            Assert.Equal("Verint V3320FD-DN", registry.DevTypes[new Guid("28DB1E44-4075-415C-B1E9-E4609007497A")].DevTypeBrandName + " " +
                registry.DevTypes[new Guid("28DB1E44-4075-415C-B1E9-E4609007497A")].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = StandInCameras.HttpCamera(path => path.Contains("network_rtsp_port") ? "network_rtsp_port='" + rtspPort + "'\r\n"
                : path.Contains("network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "verint", DevTypeId = S5, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<Gardalor.IpDevices.Cameras.VivotekRtpFramePlayer>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.Contains(webRequests, r => r.StartsWith("GET /cgi-bin/admin/getparam.cgi?network_rtsp_port "));
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The S5xxx type's inputs stream (DigitalInputPoller) reads the camera's getdi.cgi
        // for the inputs' first states, then polls it and raises only an input whose value changes in a later answer.
        [Fact]
        public void VerintInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "di0=0\r\ndi1=0\r\n" : "di0=0\r\ndi1=1\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "verint-io", DevTypeId = S5, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<DigitalInputPoller>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 10000), string.Join("|", requests.ToArray()));
                    // The first answer gives the inputs' states (di0 is input 1); a later one raises only di1, which changed.
                    lock (events) Assert.Equal("2=1", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                    lock (requests) Assert.StartsWith("GET /cgi-bin/dido/getdi.cgi ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
