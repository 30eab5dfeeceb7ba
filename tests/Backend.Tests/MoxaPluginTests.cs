using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Moxa V-Port plug-in (006 MoxaPlugin.cs) loaded by the server's plug-in host: a channel made through the
    // registry as the server makes it streams its second stream (UdpSubStream, on CameraStreaming.UdpStreamSource) from
    // DevicePluginChannelTests' RTSP camera (its 554 mapped to the stand-in's port); the V-Port's PTZ controller
    // (MoxaPtzController) asks DeviceStreamsTests' web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class MoxaPluginTests
    {
        private static readonly Guid VPort = new Guid("0CAC384A-FB81-428A-B9D6-8C6AC35C664E");

        [Fact]
        public void ServersPluginHostRegistersTheVPortWithItsThreeFormats()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Moxa V-Port", registry.DevTypes[VPort].DevTypeBrandName + " " + registry.DevTypes[VPort].DevTypeModelName);
            foreach (var format in new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.Mpeg2 })
                Assert.Equal(ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SubStreamA | ChannelStreamTypes.SubStreamB,
                    registry.RtfrReferences[VPort][format].Capabilities.SupportedStreamTypes);
        }

        // With two sub-stream sets the channel's second stream is the camera's RTSP path of stream 2 on the fixed 554.
        [Fact]
        public void VPortChannelStreamsItsSecondStreamsUdpstreamPath()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vport", DevTypeId = VPort, ChannelNum = 1, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }, UseAlternativeStream = true,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MPEG4 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamB);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                Assert.Equal("CameraStreaming.UdpStreamSource", driver.GetType().FullName);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/udpstream_ch1_stream2 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The channel's PTZ controller: the preset names of the camera's PTZ page, the first called as the camera's
        // preset 1; a move up-right at full speed as the camera's top speed 16 on both axes.
        [Fact]
        public void VPortPtzReadsItsPresetNamesAndSendsItsCommandsToSetptzctrl()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => Encoding.ASCII.GetBytes(path == "/ptzpanel_main.asp"
                ? "<select>\n<option value=\"1\">Gate</option>\n<option value=\"2\">Yard</option>\n</select>" : "OK"), requests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "vport", DevTypeId = VPort, ChannelNum = 1, IsPTZ = true, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var ptz = ((ICameraServiceProvider)cameraService).GetPtzController();
                Assert.IsType<MoxaPtzController>(ptz);
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(0);
                ptz.ContiniousMove(100, 100);
                lock (requests)
                {
                    Assert.StartsWith("GET /moxa-cgi/setptzctrl.cgi?channel=1&move=gopreset&recall=1 ", requests[1]);
                    Assert.StartsWith("GET /moxa-cgi/setptzctrl.cgi?channel=1&move=upright&speedpan=16&speedtilt=16 ", requests[2]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
