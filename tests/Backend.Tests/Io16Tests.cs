using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 24, 29-31), part io16 (session 12): the alarm input streams, relay/alarm output controllers and
    // the output codec reader directly in 006_MideDor/src, against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Io16Tests
    {
        private static ConnectionParameters Params(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "io16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static object Create(string typeName, params object[] args)
        {
            return Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), args);
        }

        // The request lines, read as HTTP/1.1: Mono keeps a host:port's ServicePoint, which sends HTTP/1.0 after an earlier
        // test's stand-in on a port the system gave out again answered 1.0 (seen once in CI).
        private static string[] Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0]).Replace(" HTTP/1.0", " HTTP/1.1")).ToArray();
        }

        // AlarmOutputsController: the output count is the number of Type=Alarmout entries of io.cgi; output 0 is switched
        // as AlarmOutput.1, held (ManualDuration=Always); the states come from eventstatus.cgi; a reply other than OK fails.
        [Fact]
        public void AlarmOutputsControllerCountsSwitchesAndReadsTheAlarmOutputs()
        {
            var requests = new List<string>();
            bool refuse = false;
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
                line.Contains("action=view") ? "AlarmOutput.1.Type=AlarmOut\r\nAlarmOutput.2.Type=AlarmOut\r\n"
                : line.Contains("eventstatus.cgi") ? "Channel.0.Motion=False\r\nAlarmOutput.1=False\r\nAlarmOutput.2=True\r\n"
                : refuse ? "NG" : "OK", requests);
            try
            {
                var outputs = (IDigitalOutputsController)Create("AlarmOutputsController", Params(camera));
                outputs.Reinitialization();
                Assert.Equal(2, outputs.GetCapabilities().OutputsCount);
                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                outputs.SetOutput(0, 1);
                Assert.Equal(new[] { "0=0", "1=1" }, outputs.GetOutputsStates().Select(p => p.Index + "=" + p.Value).ToArray());
                Assert.Contains("GET /stw-cgi/io.cgi?msubmenu=alarmoutput&action=control&AlarmOutput.1.State=On&AlarmOutput.1.ManualDuration=Always HTTP/1.1", Lines(requests));
                refuse = true;
                Assert.ThrowsAny<Exception>(() => outputs.SetOutput(1, 0));
            }
            finally { camera.Stop(); }
        }

        // ThreadRelayOutputController (RelayOutputController.cs): Reinitialization takes the stream's thread id, which the
        // relay write carries; the write must be answered with "success"; the state of RELAYOUT[0] is read from info.get.
        [Fact]
        public void ThreadRelayOutputControllerWritesTheRelayWithTheStreamThreadId()
        {
            var requests = new List<string>();
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
                line.Contains("/info.get") ? "RelayOutA=[1]\r\n" : Uri.UnescapeDataString(line).Contains("RELAYOUT[0]=1") ? "Success" : "Error", requests);
            try
            {
                Func<string> threadId = () => "42";
                var relay = (IDigitalOutputsController)Create("ThreadRelayOutputController", threadId, Params(camera));
                relay.Reinitialization();
                relay.SetOutput(0, 1);
                Assert.Contains("GET /RelayOut.set?RELAYOUT[0]=1&THREAD_ID=42 HTTP/1.1", Lines(requests));
                Assert.Equal(1, relay.GetOutputsStates().Single().Value);
                Assert.ThrowsAny<Exception>(() => relay.SetOutput(0, 0));
            }
            finally { camera.Stop(); }
        }

        // RelayOutputController2 (ThreeSDevicePlugin's alarm source): output 0 is portctrl.cgi's out1.
        [Fact]
        public void RelayOutputController2SwitchesTheOutputNumberedFromOne()
        {
            var requests = new List<string>();
            var camera = MideDorPartHTests.HttpCamera((line, body) => "OK", requests);
            try
            {
                var relay = (IDigitalOutputsController)Create("RelayOutputController2", Params(camera));
                relay.Reinitialization();
                relay.SetOutput(1, 1);
                Assert.Contains("GET /portctrl.cgi?action=update&out2=1 HTTP/1.1", Lines(requests));
                Assert.False(relay.GetCapabilities().ImpulseModeSupports);
            }
            finally { camera.Stop(); }
        }

        // OutputCodecResolver (ApixDevicePlugin's GetOutputSoundCodec): the selected option of audio.html picks the codec;
        // G.726 at 24 kbit/s when selected, G.711 for G.711 (64Kbps).
        [Fact]
        public void OutputCodecResolverTakesTheSelectedCodecOfTheAudioPage()
        {
            var requests = new List<string>();
            string selected = "G.726 (24Kbps)";
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
                "<select><option value=\"0\">G.711 (64Kbps)</option><option value=\"1\" selected>" + selected + "</option></select>", requests);
            try
            {
                var conParams = Params(camera);
                var codec = OutputCodecResolver.GetOutputCodec(conParams);
                Assert.IsType<Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec>(codec);
                selected = "G.711 (64Kbps)";
                Assert.IsType<Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec>(OutputCodecResolver.GetOutputCodec(conParams));
                Assert.Contains("GET /audio.html HTTP/1.1", Lines(requests));
            }
            finally { camera.Stop(); }
        }

        // AlarmFrameProvider (LtvCameraPlugin's alarm input stream): polls the event status page and reports input 1 on
        // when rise_alarm turns 1 and off when it turns 0, once each.
        [Fact]
        public void AlarmFrameProviderReportsTheAlarmInputOnItsChanges()
        {
            var requests = new List<string>();
            int polls = 0;
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
                "status\r\nmotion=0\r\nvideo_loss=0\r\nrise_alarm=" + (Interlocked.Increment(ref polls) < 4 ? "1" : "0") + " end\r\n", requests);
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)Create("AlarmFrameProvider", Params(camera), new SubStreamParameters(StreamTypes.Main));
            var levels = new List<string>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (levels) levels.Add(input.InputNumber + "=" + input.Level);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (levels) return levels.Count >= 2; }, 10000));
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref polls) >= 6, 10000));
                lock (levels) Assert.Equal(new[] { "1=1", "1=0" }, levels.ToArray());
                Assert.Contains("GET /cgi-bin/action.fcgi?api=get_setup.event.status HTTP/1.1", Lines(requests));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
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
            var camera = MideDorPartHTests.HttpCamera((line, body) =>
            {
                string answer;
                var resource = body.Substring(body.IndexOf("resource=", StringComparison.Ordinal) + "resource=".Length);
                return answers.TryGetValue(resource, out answer) ? answer : "\"false\"";
            }, requests);
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)Create("ThermalAlarmAnalyst", Params(camera), new SubStreamParameters(StreamTypes.Main));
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
        // The output drivers that stand under a taken name (built renamed): each switches output 0 (or 1) on with the
        // request its camera takes.
        private static string[] Switch(string typeName, int output, Func<string, string, string> answer)
        {
            var requests = new List<string>();
            var camera = MideDorPartHTests.HttpCamera(answer, requests);
            try
            {
                var outputs = (IDigitalOutputsController)Create(typeName, Params(camera));
                outputs.Reinitialization();
                outputs.SetOutput(output, 1);
                lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0] + " " + r.Substring(r.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4))).ToArray();
            }
            finally { camera.Stop(); }
        }

        // AlarmPortOutputController (AlarmOutputController.3.cs): reads the alarm port setup and posts it back with
        // out_oper switched to useron.
        [Fact]
        public void AlarmPortOutputControllerPostsTheAlarmPortSetupBackWithTheOutputOn()
        {
            var requests = Switch("AlarmPortOutputController", 0, (line, body) =>
                body.StartsWith("action=get_setup") ? "&in_oper=on&out_oper=useroff&delay=5&" : "OK");
            Assert.Equal(new[]
            {
                "POST /cgi-bin/action.fcgi HTTP/1.1 action=get_setup&menu=event.alarm_port",
                "POST /cgi-bin/action.fcgi HTTP/1.1 action=set_setup&menu=event.alarm_port&in_oper=on&out_oper=useron&delay=5&",
            }, requests);
        }

        // AlarmOutCgiController (AlarmOutputController.4.cs): alarmout_cgi with the output number as given and the login.
        [Fact]
        public void AlarmOutCgiControllerSetsTheOutputThroughAlarmoutCgi()
        {
            Assert.Equal(new[] { "GET /cgi-bin/alarmout_cgi?action=set&Output=1&user=admin&pwd=secret&Status=1 HTTP/1.1 " },
                Switch("AlarmOutCgiController", 1, (line, body) => "OK"));
        }

        // ManualAlarmOutController (AlarmOutputController.cs): output 0 is ManualAlarmOut/1, its status true in the XML.
        [Fact]
        public void ManualAlarmOutControllerPostsTheStatusToTheOutputNumberedFromOne()
        {
            var request = Switch("ManualAlarmOutController", 0, (line, body) => "<status>success</status>").Single();
            Assert.StartsWith("POST /ManualAlarmOut/1 HTTP/1.1 ", request);
            Assert.Contains("<status>true</status>", request);
        }

        // GpoRelayOutputController (RelayOutputController.3.cs): vb.htm's setgpo=1.
        [Fact]
        public void GpoRelayOutputControllerSetsTheGpo()
        {
            Assert.Equal(new[] { "GET /vb.htm?setgpo=1 HTTP/1.1 " }, Switch("GpoRelayOutputController", 0, (line, body) => "OK setgpo"));
        }
    }
}
