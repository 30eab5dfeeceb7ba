using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The FLIR plug-in (006 FlirPlugin.cs) loaded by the server's plug-in host: its types and the AX's thermal alarm
    // analyst; a D-Series channel made through the registry as the server makes it, its streams read by the plug-in's
    // RtspStream from DevicePluginChannelTests' RTSP camera (its 554 mapped to the stand-in's port) and its PTZ
    // speaking to a stand-in web camera; all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class FlirPluginTests
    {
        private static readonly Guid DSeries = new Guid("5E494B8A-CB2B-4156-BCC9-E2B4B282AC27");

        private static readonly Guid Ax = new Guid("95E427F1-7326-4759-AA71-9031DB15F360");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // Both types, and the AX's one analyst: the thermal alarm, its results read by the camera's thermal alarm poller.
        [Fact]
        public void ServersPluginHostRegistersTheFlirTypesAndTheAxThermalAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "FLIR D-Series", "FLIR AX" }, new[] { DSeries, Ax }.Select(id => registry.DevTypes[id].DevTypeBrandName + " " + registry.DevTypes[id].DevTypeModelName));
            var analyst = Assert.Single(registry.DevTypes[Ax].CameraBuiltInAnalystDescriptions);
            Assert.Equal(AnalystGuids.ThermalAlarmAnalystId, analyst.Id);
            var service = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ax", DevTypeId = Ax, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            Assert.Equal(typeof(global::ThermalAlarmAnalyst), service.AnalystTypes[analyst.Id]);
            Assert.Equal(typeof(BrilavioPrimeProvider), service.StreamClasses[ChannelStreamTypes.Primary]);
        }

        // The main stream asks the camera for /ch2; with two sub-stream sets the alternative stream is there too, on /ch3.
        [Theory]
        [InlineData(false, "/ch2 ")]
        [InlineData(true, "/ch3 ")]
        public void DSeriesChannelStreamsItsRtspPath(bool alternative, string path)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "flir", DevTypeId = DSeries, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }, UseAlternativeStream = alternative,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264 }
            };
            var serverStream = alternative ? ChannelStreamTypes.SubStreamB : ChannelStreamTypes.SubStreamA;
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(serverStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(alternative ? ChannelStreamTypes.ExtraStream : ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RtspStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(serverStream, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Contains(path, requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The D-Series' PTZ (PtzController on its NexusSession): the login (PHP session, then the CGI session bound to it),
        // the remote control asked, then each Nexus.cgi command with the CGI session in its query and the PHP session as
        // cookie; a command the camera answers with a non-zero return code fails.
        [Fact]
        public void DSeriesPtzLogsInAndSendsNexusCommandsInItsSession()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/api/login") ? "{\"error\":false,\"id\":\"php1\"}"
                : path.Contains("SERVERWhoAmI") ? "{\"id\": 42}"
                : "{\"R\":{\"Return Code\":" + (path.Contains("PTSendHome") ? "5,\"Return String\":\"busy\"" : "0") + "}}", requests);
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "flir", DevTypeId = DSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var ptz = service.PtzController;
            try
            {
                ptz.Reinitialization();
                ptz.ContiniousMove(50, 0);
                ptz.Stop();
                Assert.Throws<Basic.Exceptions.CgiCommandExecutorException>(() => ptz.MoveToHome());
                ptz.CleanUp();
                List<string> seen;
                lock (requests) seen = requests.Where(r => !r.Contains("SERVERLastNMEAGet")).ToList();
                var expected = new[] { "POST /api/login ", "GET /Nexus.cgi?action=SERVERWhoAmI&", "POST /api/login/session/save ",
                    "GET /Nexus.cgi?action=SERVERRemoteControlRequestAsync&Forced=0&session=42&", "GET /Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed=35&Elevation_Speed=0&session=42&",
                    "GET /Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed=0&Elevation_Speed=0&session=42&", "GET /Nexus.cgi?action=PTSendHome&session=42&", "GET /logout " };
                Assert.Equal(expected.Length, seen.Count);
                for (int i = 0; i < expected.Length; i++)
                    Assert.StartsWith(expected[i], seen[i]);
                Assert.Contains("username=admin&password=admin&hosttype=falcon", seen[0]);
                Assert.Contains("ses%5Bcgisession%5D=42", seen[2]);
                Assert.All(seen.Skip(2), r => Assert.Contains("Cookie: PHPSESSID=php1", r));
            }
            finally
            {
                camera.Stop();
            }
        }

        // ThermalAlarmAnalyst: finds the first active mbox zone (zone 2 here), reads its measure box (camera units 0..80)
        // and, while the zone's alarm is triggered, reports the box's maximum temperature in the frame's 0..1 units.
        [Fact]
        public void ThermalAlarmAnalystReportsTheMaxTemperatureOfTheActiveZone()
        {
            var requests = new List<string>();
            var answers = new Dictionary<string, string>
            {
                { ".image.sysimg.alarms.measfunc.2.measFuncType", "\"mbox\"" },
                { ".image.sysimg.alarms.measfunc.2.active", "\"true\"" },
                { ".image.sysimg.alarms.measfunc.2.measFuncId", "\"3\"" },
                { ".image.sysimg.alarms.measfunc.2.trig", "\"true\"" },
                { ".image.sysimg.measureFuncs.mbox.3.x", "20" },
                { ".image.sysimg.measureFuncs.mbox.3.y", "40" },
                { ".image.sysimg.measureFuncs.mbox.3.width", "40" },
                { ".image.sysimg.measureFuncs.mbox.3.height", "20" },
                { ".image.sysimg.measureFuncs.mbox.3.maxT", "\"37.51234\"" },
            };
            var camera = StandInCameras.HttpCamera((line, body) =>
            {
                string answer;
                var resource = body.Substring(body.IndexOf("resource=", StringComparison.Ordinal) + "resource=".Length);
                return answers.TryGetValue(resource, out answer) ? answer : "\"false\"";
            }, requests);
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)DigitalOutputsControllerTests.Create("ThermalAlarmAnalyst", DigitalOutputsControllerTests.Params(camera), new SubStreamParameters(StreamTypes.Main));
            var alarms = new List<Basic.Device.Analysts.Events.CameraBuiltInThermalAlarmEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var alarm = e.Event as Basic.Device.Analysts.Events.CameraBuiltInThermalAlarmEvent;
                if (alarm != null)
                    lock (alarms) alarms.Add(alarm);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000));
                Basic.Device.Analysts.Events.CameraBuiltInThermalAlarmEvent first;
                lock (alarms) first = alarms[0];
                Assert.Equal(37.512, first.Temperature, 3);
                Assert.Equal(0.25, first.AlarmZoneLeft, 6);
                Assert.Equal(0.5, first.AlarmZoneTop, 6);
                Assert.Equal(0.5, first.AlarmZoneWidth, 6);
                Assert.Equal(0.25, first.AlarmZoneHeight, 6);
                lock (requests) Assert.Contains(requests, r => r.StartsWith("POST /res.php ") && r.EndsWith("action=get&resource=.image.sysimg.alarms.measfunc.1.active"));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
