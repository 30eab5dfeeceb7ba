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
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.Axis.Models.Axis_2xxCam.IO;
using Xunit;

namespace Backend.Tests
{
    // The camera drivers of 006 that report inputs, motion and alarms (streams, their parsers and helpers), each made
    // as its plug-in makes it and asked for its job against a stand-in camera on 127.0.0.1. CameraWithPorts and CameraAt give
    // other plug-ins' tests a stand-in camera's connection parameters.
    [Collection("LogFacade.LogManager")]
    public class DeviceStreamsTests
    {
        // A camera's CGI page on loopback: every request with Digest credentials is answered with the given body and
        // counted.
        private static TcpListener CgiCamera(string body, List<string> requests)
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
                            var buffer = new byte[4096];
                            int read = stream.Read(buffer, 0, buffer.Length);
                            var request = Encoding.ASCII.GetString(buffer, 0, read);
                            // The camera asks for Digest authentication and answers only requests that carry it.
                            byte[] answer;
                            if (request.Contains("Authorization: Digest username=\"admin\""))
                            {
                                lock (requests)
                                    requests.Add(request.Split('\r')[0]);
                                answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            }
                            else
                            {
                                answer = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"4d2a\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n");
                            }
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Camera(TcpListener listener, bool isIOProcessingOn)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, isIOProcessingOn, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera server creates a device's stream from the type its plug-in registers, with the connection and
        // sub-stream parameters.
        private static CameraStreamBase CreateStream(string typeName, ConnectionParameters conParams, StreamTypes streamType)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "device-streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(streamType));
        }

        [Fact]
        public void InputStatusStreamPollsTheCameraWithDigestCredentialsAndReportsTheClosedInputOnce()
        {
            var requests = new List<string>();
            var listener = CgiCamera("Input.I0.Active=closed\r\nOutput.O0.Active=open\r\n", requests);
            var stream = CreateStream("CameraStreaming.DigitalInputStatusSubStream", Camera(listener, true), StreamTypes.Main);
            var inputs = new List<InputSignalLevelChangedDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (inputs) inputs.Add(input);
            };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                // Several polls (one each 200 ms) of the same state.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < deadline)
                {
                    lock (requests)
                        if (requests.Count >= 4)
                            break;
                    Thread.Sleep(50);
                }
                Assert.True(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }

            lock (requests)
            {
                Assert.True(requests.Count >= 4);
                Assert.All(requests, r => Assert.StartsWith("GET /asp/config.cgi?action=list&group=Input.I0.Active,Output.O0.Active ", r));
            }
            lock (inputs)
            {
                var input = Assert.Single(inputs);
                Assert.Equal(1, input.InputNumber);
                Assert.Equal(1, input.Level);
            }
        }

        // The Videotec-type input stream (MacroscopPlugin36's DigitalInputPoller): started as a channel starts it, it
        // reads /cgi-bin/dido/getdi.cgi once for the inputs' first states, then polls it each second and reports the
        // input whose state changed (di0 is the server's input 1).
        [Fact]
        public void DigitalInputPollerReportsTheInputWhoseStateChanged()
        {
            var requests = new List<string>();
            var camera = ComproPluginTests.HttpCamera(index => index == 0 ? "di0=0\r\ndi1=0\r\n" : "di0=1\r\ndi1=0\r\n", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var driver = new DigitalInputPoller(ComproPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main));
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
                        Assert.Equal(1, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                        Assert.Single(events);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/dido/getdi.cgi HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static ConnectionParameters CameraWithPorts(TcpListener camera, Dictionary<int, ExternalNetworkPortInfo> ports = null)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "device-streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            // A camera whose ports are all named apart is addressed by its host alone.
            string address = ports == null ? "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port : "127.0.0.1";
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports ?? new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // MotionAreaManager (the motion areas of a DVR's motion streams): the areas read from the recorder's motion setup
        // (a 12x8 cell mask each), an event message's bit mask turned into the triggered areas, the end of motion once.
        [Fact]
        public void MotionAreaManagerReportsTheTriggeredAreasOfTheRecordersSetup()
        {
            var requests = new List<string>();
            var mask = new StringBuilder();
            for (int row = 0; row < 8; row++)
                for (int column = 0; column < 12; column++)
                    mask.Append(row < 4 && column < 6 ? '1' : '0');
            var camera = StandInCameras.HttpCamera(path => "enable=1\r\nsensitivity=50\r\ncount=1\r\narea0=" + mask + "\r\nname0=Door\r\n", requests);
            CameraWithPorts(camera);
            var detected = new List<System.Windows.Rect[]>();
            int stopped = 0;
            var manager = new MotionAreaManager(rects => { lock (detected) detected.Add(rects); }, () => Interlocked.Increment(ref stopped),
                new NetworkCredential("admin", "secret"), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
            manager.StartMonitoring();
            try
            {
                var triggered = new byte[24];
                triggered[15] = 1; // area 0's bit
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    manager.ProcessFrame(triggered);
                    lock (detected) return detected.Count > 0;
                }, 10000));
                lock (detected) Assert.Equal(new System.Windows.Rect(0, 0, 0.5, 0.5), Assert.Single(detected[0]));
                lock (requests) Assert.StartsWith("GET /cgi-bin/action.fcgi?api=get_setup.event.motion ", requests[0]);
                manager.ProcessFrame(new byte[24]);
                manager.ProcessFrame(new byte[24]);
                Assert.Equal(1, stopped);
            }
            finally
            {
                manager.StopMonitoring();
                camera.Stop();
            }
        }

        // MotionAreaManager: an area of a single marked cell (row 2, column 3 of the 12x8 mask) is reported as that one
        // cell, a twelfth of the width and an eighth of the height (fractions rounded to two decimals).
        [Fact]
        public void MotionAreaManagerReportsASingleCellAreaAsThatCell()
        {
            var requests = new List<string>();
            var mask = new StringBuilder();
            for (int row = 0; row < 8; row++)
                for (int column = 0; column < 12; column++)
                    mask.Append(row == 2 && column == 3 ? '1' : '0');
            var camera = StandInCameras.HttpCamera(path => "enable=1\r\nsensitivity=50\r\ncount=1\r\narea0=" + mask + "\r\nname0=Door\r\n", requests);
            CameraWithPorts(camera);
            var detected = new List<System.Windows.Rect[]>();
            var manager = new MotionAreaManager(rects => { lock (detected) detected.Add(rects); }, () => { },
                new NetworkCredential("admin", "secret"), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
            manager.StartMonitoring();
            try
            {
                var triggered = new byte[24];
                triggered[15] = 1; // area 0's bit
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try { manager.ProcessFrame(triggered); } catch (ArgumentException) { }
                    lock (detected) return detected.Count > 0;
                }, 10000));
                lock (detected)
                {
                    var area = Assert.Single(detected[0]);
                    Assert.Equal(0.25, area.X, 6);
                    Assert.Equal(0.25, area.Y, 6);
                    Assert.Equal(0.08, area.Width, 6);
                    Assert.Equal(0.13, area.Height, 6);
                }
            }
            finally
            {
                manager.StopMonitoring();
                camera.Stop();
            }
        }

        // MotionDetectionParser (the motion flag of a camera's event text): the "detected" item in either attribute
        // order; no flag in text without MotionDetection or without that item.
        [Theory]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Name=\"detected\" Value=\"true\"/>", true)]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Value=\"False\" Name=\"detected\"/>", false)]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Name=\"state\" Value=\"true\"/>", null)]
        [InlineData("<tt:Topic>AlarmIn</tt:Topic><tt:SimpleItem Name=\"detected\" Value=\"true\"/>", null)]
        public void MotionDetectionParserReadsTheDetectedItem(string text, bool? detected)
        {
            Assert.Equal(detected, MotionDetectionParser.ParseMotionDetection(text));
        }

        // AlarmInputMonitor (on CameraEventMonitor): the camera's event page polled, its Alarm_in value raised as the
        // level of the camera's first input.
        [Fact]
        public void AlarmInputMonitorRaisesTheAlarmInputLevel()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "Motion_Detection=0\r\nAlarm_in=1\r\n", requests);
            var events = new List<RawEvent>();
            var stream = new AlarmInputMonitor(CameraWithPorts(camera), new SubStreamParameters(StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is InputSignalLevelChangedDeviceEvent); }, 10000));
                lock (events)
                {
                    var input = (InputSignalLevelChangedDeviceEvent)events.Find(e => e is InputSignalLevelChangedDeviceEvent);
                    Assert.Equal(1, input.InputNumber);
                    Assert.Equal(1, input.Level);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/EventInfo_tag.cgi?EventInfo_tag=get ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        internal static ConnectionParameters CameraAt(string address)
        {
            // As the camera server starts: the plug-in host gives the streams their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "device-streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void TcpMotionProviderReadsTheAlarmFeedOnPort5656AndRaisesMotionThenItsEnd()
        {
            // The stand-in camera's alarm feed: the driver drops the first block, then a byte above '0' is motion, '0' none.
            var listener = new TcpListener(IPAddress.Loopback, 5656);
            listener.Start();
            var events = new List<RawEvent>();
            var done = new ManualResetEventSlim();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var feed = client.GetStream())
                    {
                        foreach (byte b in new byte[] { (byte)'9', (byte)'1', (byte)'0' })
                        {
                            feed.WriteByte(b);
                            Thread.Sleep(300);
                        }
                        done.Wait(20000);
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();

            var stream = new TcpMotionProvider(CameraAt("127.0.0.1:80"), new SubStreamParameters(Gardalor.StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = Assert.IsType<MotionDetectedDeviceEvent>(events.Find(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent));
                    Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), Assert.Single(motion.Rects));
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                done.Set();
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void TcpMotionProviderRaisesNoMoreMotionOnceTheCameraClosesTheAlarmFeed()
        {
            // The stand-in camera's alarm feed: the dropped first block, one motion byte, then the camera hangs up.
            var listener = new TcpListener(IPAddress.Loopback, 5656);
            listener.Start();
            var events = new List<RawEvent>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var feed = client.GetStream())
                    {
                        foreach (byte b in new byte[] { (byte)'1', (byte)'9' })
                        {
                            feed.WriteByte(b);
                            Thread.Sleep(300);
                        }
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();

            var stream = new TcpMotionProvider(CameraAt("127.0.0.1:80"), new SubStreamParameters(Gardalor.StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is MotionDetectedDeviceEvent); }, 10000));
                camera.Join(5000);
                Thread.Sleep(1000);
                lock (events)
                    Assert.Equal(1, events.Count(e => e is MotionDetectedDeviceEvent));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void JsonInputEventRaisesTheChannelsStartAndStop()
        {
            var signals = new List<string>();
            var helper = new CameraStreaming.DigitalInputsJsonHelper((index, value) => signals.Add(index + "=" + value));
            Func<string, Basic.Data.ByteDataChunk> message = text =>
            {
                byte[] b = System.Text.Encoding.UTF8.GetBytes("xx" + text);
                return new Basic.Data.ByteDataChunk(b, 2, b.Length - 2);
            };

            helper.ProcessAlarmInData(message("{\"Channel\" : 2, \"Event\" : {\"Status\" : \"start\" }, \"Name\" : \"AlarmLocal\"}"));
            Assert.Equal(new[] { "2=1" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData(message("{\"Channel\" : 2, \"Event\" : {\"Status\" : \"Stop\" }, \"Name\" : \"AlarmLocal\"}"));
            // A message without a channel changes nothing.
            helper.ProcessAlarmInData(message("{\"Event\" : {\"Status\" : \"Start\" }, \"Name\" : \"AlarmLocal\"}"));
            Assert.Equal(new[] { "2=0" }, signals);
        }
    }
}
