using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The cameras' digital output controllers (relay and alarm outputs) of 006_MideDor/src and its CameraStreaming
    // folder, made as the channel makes them for a camera, each against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DigitalOutputsControllerTests
    {
        internal static ConnectionParameters Params(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "digital-outputs-controller-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        internal static object Create(string typeName, params object[] args)
        {
            return Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), args);
        }

        // The request lines, read as HTTP/1.1: Mono keeps a host:port's ServicePoint, which sends HTTP/1.0 after an earlier
        // test's stand-in on a port the system gave out again answered 1.0 (seen once in CI).
        internal static string[] Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0]).Replace(" HTTP/1.0", " HTTP/1.1")).ToArray();
        }

        // ThreadRelayOutputController (RelayOutputController.cs): Reinitialization takes the stream's thread id, which the
        // relay write carries; the write must be answered with "success"; the state of RELAYOUT[0] is read from info.get.
        [Fact]
        public void ThreadRelayOutputControllerWritesTheRelayWithTheStreamThreadId()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) =>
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

        // The output drivers that stand under a taken name (built renamed): each switches output 0 (or 1) on with the
        // request its camera takes.
        private static string[] Switch(string typeName, int output, Func<string, string, string> answer)
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(answer, requests);
            try
            {
                var outputs = (IDigitalOutputsController)Create(typeName, Params(camera));
                outputs.Reinitialization();
                outputs.SetOutput(output, 1);
                lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0] + " " + r.Substring(r.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4))).ToArray();
            }
            finally { camera.Stop(); }
        }

        // AlarmPortOutputController (AlarmPortOutputController.cs): reads the alarm port setup and posts it back with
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

        // AlarmOutCgiController (AlarmOutCgiController.cs): alarmout_cgi with the output number as given and the login.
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

        // GpoRelayOutputController (GpoRelayOutputController.cs): vb.htm's setgpo=1.
        [Fact]
        public void GpoRelayOutputControllerSetsTheGpo()
        {
            Assert.Equal(new[] { "GET /vb.htm?setgpo=1 HTTP/1.1 " }, Switch("GpoRelayOutputController", 0, (line, body) => "OK setgpo"));
        }

            // CameraStreaming/GpioRelayOutput (on 003's DigitalOutputsControllerBase): only output 0 exists, sent as
            // the device's Out1 through /SetGPIO.cgi; re-initialising the outputs drives Out1 low.
        [Fact]
        public void GpioRelayOutputSwitchesOnlyOutputZeroAsOut1()
        {
            var requests = new List<string>();
            var camera = VivotekPluginTests.HttpCamera("OK", requests);
            try
            {
                var output = new CameraStreaming.GpioRelayOutput(EverFocusPluginTests.Params(camera));
                output.SetOutput(0, 1);
                output.SetOutput(1, 1);
                output.Reinitialization();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count(r => r.StartsWith("GET /SetGPIO.cgi")));
                    Assert.StartsWith("GET /SetGPIO.cgi?Out1STA=1 HTTP", requests.First(r => r.StartsWith("GET /SetGPIO.cgi")));
                    Assert.StartsWith("GET /SetGPIO.cgi?Out1STA=0 HTTP", requests.Last(r => r.StartsWith("GET /SetGPIO.cgi")));
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera's output controller as the channel creates it for the camera at the given address.
        internal static global::DigitalOutputsControllerBase OutputController(string typeName, TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "digital-outputs-controller-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (global::DigitalOutputsControllerBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams);
        }

        [Fact]
        public void CameraAlarmOutputControllerLogsInAndSwitchesTheOutputUnderItsSession()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) => line.StartsWith("POST /goform/WEB_UsrLoginProc ")
                ? "<script>var vID = \"4711\";</script>" : "nRet=0", requests);
            try
            {
                OutputController("CameraStreaming.CameraAlarmOutputController", camera).SetOutput(1, 1);

                lock (requests)
                {
                    Assert.Contains("UserName=admin&Password=secret", requests[0]);
                    Assert.StartsWith("POST /asppage/common/Ajax_getAlarm_Request.asp ", requests[1]);
                    // The device numbers its outputs from one.
                    Assert.EndsWith("AlarmOutFlag=1&AlarmOutId=2&AlarmOutDeviceType=1&ID=4711", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CameraAlarmOutputControllerFailsWhenTheCameraRefusesTheSwitch()
        {
            var camera = StandInCameras.HttpCamera((line, body) => line.StartsWith("POST /goform/WEB_UsrLoginProc ")
                ? "var vID = \"12\";" : "nRet=-1", new List<string>());
            try
            {
                var controller = OutputController("CameraStreaming.CameraAlarmOutputController", camera);
                var error = Assert.ThrowsAny<ApplicationException>(() => controller.SetOutput(0, 0));
                Assert.Equal("DigitalOutputsControllerException", error.GetType().Name);
                Assert.Contains("nRet=-1", error.Message);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CgiOutputControllerClosesOutputO0ForStateOne()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) => "OK", requests);
            try
            {
                OutputController("CameraStreaming.CgiOutputController", camera).SetOutput(3, 1);

                lock (requests) Assert.StartsWith("GET /asp/config.cgi?action=update&Output.O0.Active=closed ", Assert.Single(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
