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
    // Issues 24, 29-31 (part devPlug85, session 23): the VeldeDor plug-in (VeldedorPlugin.cs, FE571283-...) loaded by the
    // server's plug-in host with its eight types; a channel of its DS-2DF5284 speed dome made through the registry as the
    // server makes it, against stand-ins on 127.0.0.1 (MideDorPartHTests' web camera, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class DevPlug85Tests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's types (DS-N104P only an alternative id of DS-Series), and the speed dome's main stream: the PSIA
        // channel's RTSP path and port from the camera's streaming channel list, the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheVeldedorTypesWhoseSpeedDomeStreamsItsChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "DS-2xxxxxx, DS-N2xx", "DS-2DF5284-A, DS-2DF1-514,572", "DS-6701HWI", "DS-2CD636F-IVS", "HTVR-xxxxLT", "DS-Series", "iDS-TCMxxx", "DS-K1Txxxxx" },
                new[] { "D2FF6DE8-2F64-412C-AEDB-A058F1A47BB5", "218278B9-E015-44E0-B795-DF43ABF61D96", "C8D61545-C1EA-4699-A2E2-B1ECB4757FC7", "F88478AA-1558-46BF-9A9C-0147E5DD3702",
                        "FC795691-9846-4E37-AFE2-7430C2480430", "16B84238-E9EB-4A7E-BB21-BDEE7D819DDC", "E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1", "C64B1D5E-2EFD-4B85-B1A2-6FB28FEC81D6" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName == "VeldeDor" ? t.DevTypeModelName : t.DevTypeBrandName));
            Assert.Contains(new Guid("8509D0DB-88A4-4856-BD0F-99F2DD5CA1D8"), registry.DevTypes[new Guid("16B84238-E9EB-4A7E-BB21-BDEE7D819DDC")].DeviceAlternativeGuids);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"urn:psialliance-org\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "dome", DevTypeId = new Guid("218278B9-E015-44E0-B795-DF43ABF61D96"), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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

        // The DS-K1T terminal's analyst stream (BuiltInAnalystSubStream) with its access-control analyst on: of the ISAPI
        // alert stream's parts only JSON ones are read, and only an access-controller event of major type 5 becomes the
        // camera's access-control event (sub type 75: the face passed).
        [Fact]
        public void TerminalAnalystStreamSendsTheAccessControllerEventOfTheAlertStream()
        {
            var requests = new List<string>();
            var camera = Dev24xTests.Camera(requests, "-", "", "/ISAPI/Event/notification/alertStream",
                new[] { "application/xml", "<EventNotificationAlert><eventType>AccessControllerEvent</eventType></EventNotificationAlert>" },
                new[] { "application/json", "{\"eventType\":\"AccessControllerEvent\",\"AccessControllerEvent\":{\"majorEventType\":2,\"subEventType\":75}}" },
                new[] { "application/json", "{\"eventType\":\"AccessControllerEvent\",\"AccessControllerEvent\":{\"majorEventType\":5,\"subEventType\":75,\"employeeNoString\":\"1001\",\"name\":\"Ivan\"}}" });
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "devplug85-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false)
            {
                EnabledCameraBuiltInAnalystsSettings = new[] { new Gardalor.CameraAnalytics.Settings.CameraBuiltInAnalystSettings { Id = new AccessControlAnalystDescription().Id } }
            };
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BuiltInAnalystSubStream", true), conParams,
                new SubStreamParameters(StreamTypes.Main));
            var events = new List<Basic.Device.Analysts.AccessControl.CameraBuiltInAccessControlEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var ev = e.Event as Basic.Device.Analysts.AccessControl.CameraBuiltInAccessControlEvent;
                if (ev != null)
                    lock (events) events.Add(ev);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            lock (events)
                Assert.Equal((int)Basic.Device.Analysts.AccessControl.AccessControlEventType.FaceAuthenticationPassed + " 1001 Ivan",
                    events[0].EventType + " " + events[0].PersonId + " " + events[0].PersonFullName);
            lock (requests) Assert.Equal("GET /ISAPI/Event/notification/alertStream HTTP/1.1", requests[0]);
        }
    }
}
