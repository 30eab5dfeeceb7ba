using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24e (session 17): FrameProviderBase9 joined to 003's CameraStreamBase; AlarmInputPoller,
    // the camera's alarm input polled over HTTP, against a stand-in camera on 127.0.0.1 that serves the event status.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24eTests
    {
        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24e-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                new SubStreamParameters(StreamTypes.Main));
        }

        // The camera: each request on its own connection; the event status answers with the body the test holds now.
        private static TcpListener StatusCamera(Func<string> body, List<string> requests)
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
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            string line = reader.ReadLine();
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            lock (requests) requests.Add(line);
                            var content = Encoding.ASCII.GetBytes(body());
                            var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(content, 0, content.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // AlarmInputPoller: the fourth line's rise_alarm is the input's level; only its changes become events (input 1).
        [Fact]
        public void AlarmInputPollerReportsTheInputOnlyWhenItsLevelChanges()
        {
            string level = "1";
            var requests = new List<string>();
            var camera = StatusCamera(() => "[event]\r\nmotion=0\r\nvloss=0\r\nrise_alarm=" + Volatile.Read(ref level) + " \r\n", requests);
            var events = new List<InputSignalLevelChangedDeviceEvent>();
            try
            {
                var driver = CreateStream("AlarmInputPoller", "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
                driver.EventReceived += (sender, args) => { if (args.Event is InputSignalLevelChangedDeviceEvent e) lock (events) events.Add(e); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                    int polled;
                    lock (requests) polled = requests.Count;
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= polled + 3; }, 10000));
                    Volatile.Write(ref level, "0");
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events)
                {
                    Assert.Equal(new[] { "1:1", "1:0" }, events.Select(e => e.InputNumber + ":" + e.Level).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/action.fcgi?api=get_setup.event.status HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A reply without the fourth line ends the poll loop with an error: the channel is told reception failed.
        [Fact]
        public void AlarmInputPollerGivenAShortReplyReportsAReceiveError()
        {
            var camera = StatusCamera(() => "[event]\r\nmotion=0\r\n", new List<string>());
            try
            {
                var driver = CreateStream("AlarmInputPoller", "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
                var failed = new ManualResetEventSlim();
                int inputs = 0;
                driver.EventReceived += (sender, args) =>
                {
                    if (args.Event is ReceiveDataUnknownErrorDeviceEvent) failed.Set();
                    if (args.Event is InputSignalLevelChangedDeviceEvent) Interlocked.Increment(ref inputs);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(failed.Wait(10000));
                    Assert.Equal(0, Volatile.Read(ref inputs));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
