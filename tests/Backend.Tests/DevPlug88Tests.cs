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
    // Issues 24, 29-31 (part devPlug88, session 23): the Macroscop Virtual Ip Camera plug-in (006 MacroscopPlugin15.cs)
    // loaded by the server's plug-in host with its four built-in analysts; a channel of its type made through the registry
    // reads the MJPEG stream of a stand-in camera on 127.0.0.1 through VirtualCameraStream.
    [Collection("LogFacade.LogManager")]
    public class DevPlug88Tests
    {
        private static readonly Guid VirtualIpCam = new Guid("85C2C08D-7D65-7302-7882-78D18720701A");

        [Fact]
        public void ServersPluginHostRegistersTheVirtualIpCameraWithItsAnalysts()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[VirtualIpCam];
            Assert.Equal("Virtual Camera Macroscop Virtual Ip Camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(new[] { "TemperatureReceivingAnalystDescription", "ThermalAlarmAnalystDescription", "LineCrossingDetectionAnalystDescription", "PeopleCountingAnalystDescription" },
                type.CameraBuiltInAnalystDescriptions.Select(a => a.GetType().Name).ToArray());
        }

        // The counting analyst (session 37: the first-commit PeopleCountingEventSimulator, not a written copy) started on a
        // channel of the type sends its four alarm types, then the counters, all zeros on the first pass.
        [Fact]
        public void CountingAnalystSendsItsAlarmsThenTheCounters()
        {
            var analystId = PluginFactory.GetDeviceRegistry().DevTypes[VirtualIpCam].CameraBuiltInAnalystDescriptions[3].Id;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "virtual", DevTypeId = VirtualIpCam, ChannelNum = 1, Ip = "127.0.0.1:1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var events = new List<object>();
            service.NewRawEvent += (sender, e) => { lock (events) events.Add(e.Event); };
            service.StartCameraBuiltInAnalyst(analystId);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.OfType<Basic.Device.Analysts.PeopleCounting.CameraBuiltInPeopleCountersUpdatedEvent>().Any(); }, 10000));
            }
            finally
            {
                service.StopCameraBuiltInAnalyst(analystId);
            }
            lock (events)
            {
                Assert.Equal(new[] { 5, 6, 7, 8 }, events.OfType<Basic.Device.Analysts.PeopleCounting.CameraBuiltInPeopleCountingAlarmEvent>().Take(4).Select(e => e.AlarmType).ToArray());
                var counters = events.OfType<Basic.Device.Analysts.PeopleCounting.CameraBuiltInPeopleCountersUpdatedEvent>().First();
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { counters.EnteredPeopleCount, counters.ExitedPeopleCount, counters.CapacityCount, counters.TotalPeopleCount });
            }
        }

        // The main stream of an MJPEG channel asks the channel's port for the /mjpeg/main stream and hands on the pictures
        // (the stream's own table names the main one /main; session 31: its numbered keys named).
        [Fact]
        public void ChannelStreamsTheMjpegMainStreamOfTheVirtualCamera()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MideDorPartGOTests.MjpegCamera(jpeg, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "virtual", DevTypeId = VirtualIpCam, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<VirtualCameraStream>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /mjpeg/main ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The digital inputs sub-stream (written: no file gives the camera's JSON-RPC methods) POSTs its request to the
        // camera's data port and reports each input of the answer's list as a signal level, numbered from 1.
        [Fact]
        public void DigitalInputsSubStreamReportsTheInputsOfTheJsonRpcAnswer()
        {
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                        using (var client = listener.AcceptTcpClient())
                        using (var s = client.GetStream())
                        {
                            var head = new System.Text.StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)s.ReadByte());
                            int length = int.Parse(System.Text.RegularExpressions.Regex.Match(head.ToString(), @"Content-Length: (\d+)").Groups[1].Value);
                            var body = new byte[length];
                            for (int read = 0; read < length; )
                                read += s.Read(body, read, length - read);
                            lock (requests) requests.Add(head + System.Text.Encoding.UTF8.GetString(body));
                            var json = "{\"jsonrpc\":\"2.0\",\"result\":[0,1],\"id\":1}";
                            var reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + json.Length + "\r\nConnection: close\r\n\r\n" + json);
                            s.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                true, false, false, false, "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
            var stream = new MideDor.DevCon.Web2IpCam.IO.Web2IpCam_DigitalInputsSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent input)
                    lock (events) events.Add(input);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            lock (events) Assert.Equal(new[] { "1=0", "2=1" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).ToArray());
            lock (requests)
            {
                Assert.StartsWith("POST / HTTP/1.1\r\n", requests[0]);
                Assert.Contains("\"method\": \"getDigitalInputs\"", requests[0]);
            }
        }
    }
}
