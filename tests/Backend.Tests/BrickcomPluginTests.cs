using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Brickcom plug-in (BrickcomPlugin) loaded by the server's plug-in host, and its channel made through the
    // registry as the server makes it, against stand-ins on 127.0.0.1: its main stream (BrickcomMediaPlayerStream on
    // 003's RtspFrameProvider), the stream's path and size asked of DeviceStreamsTests' stand-in web camera, the video
    // from DevicePluginChannelTests' stand-in RTSP camera (its 554 mapped to the stand-in's port); its alarm stream and
    // its PTZ (CgiPtzController7). Also the second stream (BrickcomSecondStreamProvider), on the built
    // RtspFrameProvider, which sets its options through StreamOptions4 (the base's RTSP client settings).
    [Collection("LogFacade.LogManager")]
    public class BrickcomPluginTests
    {
        private static readonly Guid Brickcom = new Guid("ECFB1734-EF8A-48C4-A237-FCCA331D4FF7");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheBrickcomCamera()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[Brickcom];
            Assert.Equal("Brickcom IP camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.NotNull(type.GetDiscoveryKit());
        }

        // The main stream reads channel 1's path and size from /cgi-bin/channels.cgi, then plays /stream/bidirect/channel1
        // on the camera's RTSP port and hands on its key frame.
        [Fact]
        public void ChannelStreamsChannelOneOfTheCamerasChannelList()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/channels.cgi")
                ? "CH1.enabled=1\r\nCH1.video.format.resolutionWidth=1280\r\nCH1.video.format.resolutionHeight=720\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "brickcom", DevTypeId = Brickcom, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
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
                Assert.IsType<BrickcomMediaPlayerStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("GET /cgi-bin/channels.cgi?action=get ", webRequests[0]);
            lock (rtspRequests)
                Assert.Contains("/stream/bidirect/channel1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The plug-in's alarm stream (Tantos_TSiC211F_AlarmSubStream): with input processing on it reads the
        // camera's gpio.cgi answer and reports di1's state as the server's input 1.
        [Fact]
        public void AlarmStreamReportsTheCamerasFirstInput()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string> { { "/cgi-bin/gpio.cgi?action=get", "di1.status=1\r\ndo1.status=0\r\n" } }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new MideDor.DevCon.Tantos.Models.TSiC211F.IO.Tantos_TSiC211F_AlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        Assert.Equal(1, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Equal("GET /cgi-bin/gpio.cgi?action=get", requests[0]);
            }
            finally
            {
                web.Stop();
            }
        }

    
        // CgiPtzController7 (the PTZ of BrickcomPlugin): a zoom step of 3 is posted to ptz.cgi as rzoom=+30 (10 camera
        // units a step).
        [Fact]
        public void CgiPtzController7PostsTheZoomStepToPtzCgi()
        {
            var requests = new List<string>();
            var camera = AxisPluginTests.PagesCamera(new Dictionary<string, string> { { "/cgi-bin/ptz.cgi", "OK" } }, requests);
            try
            {
                var ptz = new CgiPtzController7(AxisPluginTests.Params(camera));
                ptz.StepZoomIn(3);
                ptz.FocusNear(2);
                Assert.Equal(new[] { "POST /cgi-bin/ptz.cgi rzoom=+30", "POST /cgi-bin/ptz.cgi rfocus=-20" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // BrickcomSecondStreamProvider: the sub stream asks for /stream2 on the RTSP port, with the Brickcom player's
        // user agent, and hands on the key frame. The sub stream is the channel's alternative stream as the server makes
        // it (StreamTypes.Extra: the drivers' StreamTypes.Sub is its name, not a stream of its own).
        [Fact]
        public void BrickcomSecondStreamDescribesStream2WithTheBrickcomUserAgent()
        {
            var describe = AxisPluginTests.Describe(rtsp => "127.0.0.1", c => new BrickcomSecondStreamProvider(c, new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 }));
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream2 ", describe);
            Assert.Contains("User-Agent: BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)\r\n", describe);
        }
    }
}
