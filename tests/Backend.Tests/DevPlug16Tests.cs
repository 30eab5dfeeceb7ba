using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug16, session 20): the PSIA plug-in (PsiaCameraPlugin) loaded by the server's plug-in
    // host; a channel of its type made through the registry as the server makes it, against stand-ins on 127.0.0.1
    // (MideDorPartHTests' web camera, DevicePluginChannelTests' RTSP camera): its video (PsiaStreamProvider), its inputs
    // (Psia_AlarmSubStream) and its PTZ (PsiaPtzControl).
    [Collection("LogFacade.LogManager")]
    public class DevPlug16Tests
    {
        private static readonly Guid PsiaCamera = new Guid(PsiaCameraPlugin.PsiaDeviceTypeGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static ICameraServiceProvider Channel(TcpListener camera, bool io, bool ptz)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "psia", DevTypeId = PsiaCamera, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = io, IsPTZ = ptz,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // The type the plug-in registers, and its channel's main stream: the channel's RTSP path and port from the camera's
        // streaming channel list, the key frame handed to the server's stream.
        [Fact]
        public void PluginHostRegistersThePsiaTypeWhoseChannelStreamsItsPsiaChannel()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[PsiaCamera];
            Assert.Equal("PSIA PSIA camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"urn:psialliance-org\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var cameraService = Channel(web, false, false);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<PsiaStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/PSIA/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The channel's inputs stream polls the camera's IO status list and raises its inputs' levels (outputs skipped).
        [Fact]
        public void InputsStreamPollsTheIoStatusAndRaisesTheInputs()
        {
            var requests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus>" +
                "<IOPortStatus><id>9</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPortStatus>" +
                "<IOPortStatus><id>2</id><ioPortType>input</ioPortType><ioState>inactive</ioState></IOPortStatus></IOPortStatusList>", requests);
            var cameraService = Channel(web, true, false);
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
                Assert.IsType<MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                    Assert.Equal(new[] { "1=1", "2=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests) Assert.StartsWith("GET /PSIA/System/IO/status ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                web.Stop();
            }
        }

        // The channel's PTZ asks the camera for its PTZ channel's id, then posts each continuous move to that channel with
        // the speed scaled to the camera's 12..60, the axis at rest left 0.
        [Fact]
        public void PtzPostsTheMoveToThePtzChannelTheCameraNames()
        {
            var requests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => line.StartsWith("GET /PSIA/PTZ/channels/1 ")
                ? "<PTZChannel xmlns=\"urn:psialliance-org\"><id>3</id></PTZChannel>" : "<ResponseStatus><statusCode>1</statusCode></ResponseStatus>", requests);
            try
            {
                var ptz = ((CameraStreamProvider)Channel(web, false, true)).GetPtzController();
                Assert.IsType<PsiaPtzControl>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                lock (requests)
                {
                    Assert.Equal(new[] { "GET /PSIA/PTZ/channels/1 ", "POST /PSIA/PTZ/channels/3/continuous " },
                        requests.Select(r => r.Substring(0, r.IndexOf("HTTP/", StringComparison.Ordinal))));
                    Assert.EndsWith("<PTZData><pan>60</pan><tilt>0</tilt><zoom>0</zoom></PTZData>", requests[1]);
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
