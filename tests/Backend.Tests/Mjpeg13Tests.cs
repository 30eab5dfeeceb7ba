using System;
using System.Collections.Generic;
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
    // Part mjpeg13 (issues 24, 30, session 11): drivers of 006_MideDor/src/[MH]*.cs against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Mjpeg13Tests
    {
        private static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mjpeg13-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A camera's web server on loopback: records each request line and answers the n-th request (from 0) with the
        // body given for it, until stopped.
        private static TcpListener HttpCamera(Func<int, string> bodies, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            string body;
                            lock (requests)
                            {
                                body = bodies(requests.Count);
                                requests.Add(Encoding.ASCII.GetString(request, 0, read).Split('\r')[0]);
                            }
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The relay of MacroscopPlugin36's first device type (Http.cs, DigitalOutputController2): re-initialising sets
        // output 1 low, switching an output on asks setdo.cgi for "H".
        [Fact]
        public void DigitalOutputController2SendsLowOnResetAndHighForOn()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => "OK", requests);
            try
            {
                var controller = new DigitalOutputController2(Camera(camera));
                controller.Reinitialization();
                controller.SetOutput(2, 1);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/setdo.cgi?do1=L HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/setdo.cgi?do2=H HTTP", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // Its input stream (Http.cs, DigitalInputMonitor): started as a channel starts it, it reads /cgi-bin/getdi.cgi
        // once for the inputs' first states, then polls it and reports the input whose state changed ("di2" is the
        // server's input 2, "H" level 1).
        [Fact]
        public void DigitalInputMonitorReportsTheInputWhoseStateChanged()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0 ? "di1=L\r\ndi2=L\r\n" : "di1=L\r\ndi2=H\r\n", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var driver = new DigitalInputMonitor(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                    lock (events)
                    {
                        Assert.Equal(2, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                        Assert.Single(events);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/getdi.cgi HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
            // The Milesight relay controller (MilesightIoDevice, internal, made by the Milesight plug-in as the device's
        // IoDevice): asks operator.cgi for the relay states, keeps the reported count of outputs sorted by index, a
        // logical state "0" being output on; switching sends trigger.event.io for the output.
        [Fact]
        public void MilesightIoDeviceReadsTheRelayStatesAndTriggersAnOutput()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0
                ? "io_relayoutput_num=2\r\nio_relayoutput_logicalstate_3=0\r\nio_relayoutput_logicalstate_2=1\r\nio_relayoutput_logicalstate_1=0\r\n"
                : "OK", requests);
            try
            {
                var type = typeof(BasicPlugin).Assembly.GetType("MilesightIoDevice", true);
                var device = (Gardalor.IpDevices.IO.IDigitalOutputsController)Activator.CreateInstance(type, Camera(camera));
                var states = device.GetOutputsStates();
                device.SetOutput(2, 1);
                Assert.Equal(new[] { "1:1", "2:0" }, states.ConvertAll(p => p.Index + ":" + p.Value).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/operator/operator.cgi?action=get.event.io&format=inf HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/operator/operator.cgi?action=trigger.event.io&trigger_alarm_output_2=1 HTTP", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
            // The remote I/O module's port counts (ModbusTcpCommunicationHelper.cs, IoPortCountReader, as the ICP DAS I/O
        // device reads them): DICH/DOCH of the module's HMI page; a page without them is a parsing failure.
        [Fact]
        public void IoPortCountReaderReadsTheCountsOfTheHmiPage()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0 ? "var DICH=8;\r\nvar DOCH=4;\r\n" : "<html></html>", requests);
            try
            {
                var counts = IoPortCountReader.GetInputsAndOutputsCount(Camera(camera));
                Assert.Equal(8, counts.InputPortsCount);
                Assert.Equal(4, counts.OutputsCount);
                Assert.Throws<Basic.Exceptions.ParsingException>(() => IoPortCountReader.GetInputsAndOutputsCount(Camera(camera)));
                lock (requests) Assert.StartsWith("GET /cgi_get?page=javahmi.htm HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
