using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part devPlug35 (session 21): the Compro plug-in (006 MacroscopPlugin46) and Compro.cs's
    // DVR plug-in loaded by the server's plug-in host, a Compro channel's H.264 main stream (H267 on RtspFrameProvider)
    // made through the registry as the server makes it against DevicePluginChannelTests' RTSP camera on 127.0.0.1 (its
    // 554 mapped to the stand-in's port), and the Compro input stream EventViewerStream (006 ProvTrassirEvents.cs, on
    // LegacyFrameProvider's hooks) against Dev5moTests' web camera.
    [Collection("LogFacade.LogManager")]
    public class DevPlug35Tests
    {
        private static readonly Guid Compro = new Guid(MacroscopPlugin46.DeviceTypeGuidString);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheComproAndTheDvr()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Compro IP-xx(W), 5xx(W,P)", types[Compro].DevTypeBrandName + " " + types[Compro].DevTypeModelName);
            var dvr = types[new Guid(DvrPlugin.DeviceTypeGuidText)];
            Assert.Equal("DVR 1.0", dvr.DevTypeBrandName + " " + dvr.DevTypeModelName);
        }

        // The Compro's H.264 main stream asks the camera's /medias1 and hands on its key frame.
        [Fact]
        public void ComproH264ChannelStreamsTheKeyFrameOfMedias1()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "compro", DevTypeId = Compro, Ip = "127.0.0.1", Login = "admin", Password = "secret",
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
                Assert.IsType<H267>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/medias1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }
        // PtzController9 (the Compro's PTZ): a continuous move right sends the camera's speed (50 of 100 as 5 of 10) and
        // direction, and again while the move lasts (the written PresetRequest loop); Stop ends it.
        [Fact]
        public void ComproPtzRepeatsTheMoveUntilStopped()
        {
            var requests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => "OK", requests);
            var ptz = new PtzController9("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, "admin", "secret");
            try
            {
                ptz.ContiniousMove(50, 0);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count(r => r.StartsWith("GET /cgi-bin/view/cammove.cgi?move=right ")) >= 2; }, 10000),
                    string.Join("|", requests.ToArray()));
                lock (requests) Assert.StartsWith("GET /cgi-bin/view/ptzspeed.cgi?speed=5 ", requests[0]);
            }
            finally
            {
                ptz.Stop();
                web.Stop();
            }
        }

        // IpPowerAlarmSubStream (written, the IP Power 9212's inputs): with input processing on it reads the switch's model
        // from /setname.htm and its inputs from /ioreadr.htm with the password cookie, and reports the input that is on.
        [Fact]
        public void IpPowerAlarmStreamReportsTheSwitchsInputThatIsOn()
        {
            var requests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => path == "/setname.htm" ? "<title>IP9212</title>" : path == "/ioreadr.htm"
                ? "<td><input value=\"Off\"></td><td><input value=\"On\"></td>" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs.IpPowerAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<InputSignalLevelChangedDeviceEvent>();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as InputSignalLevelChangedDeviceEvent;
                if (ev != null) lock (events) events.Add(ev);
            };
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                {
                    Assert.Equal(new[] { 1, 2 }, events.Select(e => e.InputNumber).OrderBy(n => n).ToArray());
                    Assert.Equal(1, events.Single(e => e.InputNumber == 2).Level);
                }
                lock (requests) Assert.Contains("Cookie: admin=secret; Taifatech=yes", requests.First(r => r.StartsWith("GET /ioreadr.htm ")));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                web.Stop();
            }
        }

        private const string ImageCell = "<td bgcolor=\"#EEEFEF\" class=\"style2\"><span class=\"content_title\">Image</span></td></tr>";

        // The event viewer's row: the state text in the second "class" piece, the entry's number in the seventh.
        private static string Page(string state)
        {
            return "<table>\r\n" + ImageCell + "\r\n<tr><td class=\"x\"><span class=\"content\">" + state + "</span></td><td class=\"x\"></td>" +
                "<td class=\"x\"></td><td class=\"x\"><span class=\"content\">3</span></td></tr>\r\n</table>\r\n";
        }

        // The first read of /cgi-bin/event/event_viewer.cgi?trigger=1 is the baseline; when entry 3's state text changes
        // on the next read, input 3 is reported at level 1 (the base counts inputs from 1: number 4).
        [Fact]
        public void EventViewerStreamReportsAnInputWhenItsEntryChangesState()
        {
            var requests = new List<string>();
            int reads = 0;
            var camera = Dev5moTests.HttpCamera(path => Page(Interlocked.Increment(ref reads) == 1 ? "Closed" : "Open"), requests);
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devplug35-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new EventViewerStream(conParams, new SubStreamParameters(StreamTypes.Main));
            InputSignalLevelChangedDeviceEvent input = null;
            var seen = new ManualResetEventSlim();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as InputSignalLevelChangedDeviceEvent;
                if (ev != null && input == null) { input = ev; seen.Set(); }
            };
            try
            {
                driver.StartSessionInternal();
                Assert.True(seen.Wait(15000), string.Join("|", requests.ToArray()));
                Assert.Equal(4, input.InputNumber);
                Assert.Equal(1, input.Level);
                lock (requests) Assert.StartsWith("GET /cgi-bin/event/event_viewer.cgi?trigger=1 ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }
    }
}
