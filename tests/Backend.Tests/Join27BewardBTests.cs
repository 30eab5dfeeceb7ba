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
    // Issues 29-31 (part beward27b, session 27): the Beward plug-in's BDR-xxV archive plays through the first commit's
    // own ArchivePlaybackStream4 (in place of the alias to BewardBSeriesPlaybackSubStream), from a stand-in web recorder
    // (MideDorPartHTests) and RTSP recorder (DevicePluginChannelTests) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27BewardBTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The recorder's fragments come from /datasearch/getpblist; the stream registers a playback key, starts the playback
        // at the asked local time by HTTP, plays /CH0<channel-1>MPB from where the recorder put it (npt=0.000-) and, at
        // release, stops the playback and unregisters the key.
        [Fact]
        public void BdrRecorderArchivePlaysThroughTheFirstCommitsArchivePlaybackStream4()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => line.Contains("/getpblist?") ? asked.AddSeconds(-30).ToLocalTime().ToString("yyyyMMddHHmmss") + ";3600\r\n"
                : line.Contains("/playback_authority_register") ? "{\"Code\":\"Ok\",\"Key\":\"K7\"}" : "{\"Code\":\"Ok\"}", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bdr-archive", DevTypeId = new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0"), ChannelNum = 2,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchivePlaybackStream4", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                var local = asked.ToLocalTime();
                lock (webRequests)
                    Assert.EndsWith("KEY=K7&PBtime=" + local.Year + "/" + local.Month + "/" + local.Day + " " + local.Hour + ":" + local.Minute + ":" + local.Second,
                        webRequests.Single(r => r.StartsWith("POST /datasearch/playback_start ")));
                lock (rtspRequests)
                {
                    Assert.Contains("/CH01MPB ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Range: npt=0.000-\r\n", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
            lock (webRequests)
            {
                Assert.EndsWith("KEY=K7", webRequests.Single(r => r.StartsWith("POST /datasearch/playback_stop ")));
                Assert.EndsWith("KEY=K7", webRequests.Single(r => r.StartsWith("POST /datasearch/playback_authority_unregister ")));
            }
        }

        // The iDS-TCM type's analyst: TcmFrameProvider finds iDS-TCM203 in /ISAPI/System/deviceInfo and reads the picture
        // upload with the TCM alert's XML (dateTime, ANPR licensePlate/line/direction/confidenceLevel), camera time CST-3.
        [Fact]
        public void TcmCameraPlateEventComesThroughTheFirstCommitsTcmFrameProvider()
        {
            byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            string alert = "<EventNotificationAlert version=\"2.0\"><dateTime>2026-12-01T10:30:00+03:00</dateTime><ANPR><licensePlate> A123BC77 </licensePlate>" +
                "<line>2</line><direction>forward</direction><confidenceLevel>97</confidenceLevel></ANPR></EventNotificationAlert>";
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path == "/ISAPI/System/deviceInfo" ? System.Text.Encoding.ASCII.GetBytes("<DeviceInfo><model>iDS-TCM203-A</model></DeviceInfo>")
                : path == "/ISAPI/System/time" ? System.Text.Encoding.ASCII.GetBytes("<Time><timeMode>NTP</timeMode><timeZone>CST-3:00:00</timeZone></Time>")
                : path == "/ISAPI/ITC/uploadPic" ? System.Text.Encoding.ASCII.GetBytes("--MIME_boundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(picture)
                    .Concat(System.Text.Encoding.ASCII.GetBytes("\r\n--MIME_boundary\r\nContent-Type: application/xml\r\n\r\n" + alert + "\r\n")).ToArray()
                : new byte[0], requests);
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "tcm", DevTypeId = new Guid("E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1"), Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var analystType = service.AnalystTypes.Values.Single();
            Assert.Equal("TcmFrameProvider", analystType.Name);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(analystType, conParams, new SubStreamParameters(StreamTypes.Main));
            var plates = new List<Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent>();
            stream.EventReceived += (sender, e) => { lock (plates) if (e.Event is Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent plate) plates.Add(plate); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (plates) return plates.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            var first = plates[0];
            Assert.Equal(new object[] { "A123BC77", "forward", 2, "NON" }, new object[] { first.PlateText, first.Direction, first.LaneNumber, first.Country });
            Assert.Equal(picture, first.PlateImage);
            Assert.Equal(new DateTime(2026, 12, 1, 7, 30, 0, DateTimeKind.Utc), first.EventTime);
            lock (requests)
            {
                Assert.StartsWith("GET /ISAPI/System/deviceInfo ", requests[0]);
                Assert.Contains(requests, r => r.StartsWith("PUT /ISAPI/ITC/uploadPic "));
            }
        }
    }
}
