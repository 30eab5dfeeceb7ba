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
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The virtual camera plug-ins, loaded by the server's plug-in host, each against stand-in cameras on 127.0.0.1. The
    // Macroscop Virtual Ip Camera plug-in (006 MacroscopPlugin15.cs) with its four built-in analysts: a channel of its
    // type made through the registry reads the MJPEG stream of a stand-in camera through VirtualCameraStream; its inputs
    // stream and simulated PTZ controller. The Virtual Camera plug-in (006 VirtualCameraPlugin.cs), which also registers
    // the JVC type: a VirtCam 1.0 channel made through the registry reads the multipart stream of a stand-in camera
    // (MediaFrameStream), and the PTZ virtual camera's controller (DvrPtzController2) sends its ptz.cgi start/stop
    // commands to a stand-in web camera.
    [Collection("LogFacade.LogManager")]
    public class VirtualCameraPluginTests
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

        // The counting analyst (PeopleCountingEventSimulator) started on a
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
        // (the stream's own table names the main one /main).
        [Fact]
        public void ChannelStreamsTheMjpegMainStreamOfTheVirtualCamera()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(jpeg, requests);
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

        // The digital inputs sub-stream POSTs its JSON-RPC request to the camera's data port and reports each input of
        // the answer's list as a signal level, numbered from 1.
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

        // CameraPtzController (CameraPtzController.2.cs, the virtual IP camera's simulated PTZ): every control offered, all
        // the move directions, and the fixed list of 25 named presets.
        [Fact]
        public void SimulatedCameraPtzControllerOffersEveryControlAndTwentyFiveNamedPresets()
        {
            var ptz = (PtzControllerBase)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType("CameraPtzController", true),
                AvtechPluginTests.Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>()));
            ptz.Reinitialization();
            var capabilities = ptz.GetCapabilities();
            Assert.Equal(Gardalor.IpDevices.PTZ.PanTiltDirection.All, capabilities.SupportedContiniousMoveDirections);
            Assert.True(capabilities.ContiniousZoomSupports && capabilities.AreaZoomSupports && capabilities.HomePositionSupports && capabilities.WipersControlSupports);

            var presets = ptz.GetPresetsNames();
            Assert.Equal(25, presets.Length);
            Assert.Equal("Garage", presets[0]);
            Assert.Equal("Store", presets[24]);
        }

        private static readonly Guid VirtCam = new Guid("036DCB41-B64A-403A-A92B-B173106A7000");

        private static readonly Guid PtzVirtCam = new Guid("3937BCED-FFB7-401C-BE49-D9CE55830636");

        internal static readonly Guid Jvc = new Guid("835AF6F9-4283-45ba-A024-C74C4376B822");

        internal static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };

        internal static SecChannel Channel(TcpListener camera, Guid type, VideoStreamFormats format = VideoStreamFormats.MJPEG)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "virtcam", DevTypeId = type, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
        }

        [Fact]
        public void ServersPluginHostRegistersTheVirtualCameraTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Virtual Camera VirtCam 1.0", types[VirtCam].DevTypeBrandName + " " + types[VirtCam].DevTypeModelName);
            Assert.Equal("Ptz Virtual Ip Camera", types[PtzVirtCam].DevTypeModelName);
            Assert.Equal("JVC VN-(Cxxx, Xxxx, Vxxx, Hxxx)", types[Jvc].DevTypeBrandName + " " + types[Jvc].DevTypeModelName);
        }

        // Starts the channel's main stream and waits for its first frame.
        internal static void StreamFirstFrame(TcpListener camera, SecChannel chDef, Action<CameraStreamBase, NewRawFrameEventArgs> check)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) check(driver, frames[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The VirtCam channel's main stream asks for the camera's root and gives each image part of the multipart reply
        // to the server's main stream.
        [Fact]
        public void VirtCamChannelStreamsTheImagePartsOfTheCamerasRoot()
        {
            var requests = new List<string>();
            var camera = TrendNetPluginTests.Camera(requests, Jpeg, Jpeg);
            StreamFirstFrame(camera, Channel(camera, VirtCam), (driver, frame) =>
            {
                Assert.IsType<MediaFrameStream>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET / ", requests[0]);
            });
        }

        // A move to the right starts with the code Right at the top speed (8) on the camera's first channel (0); the stop
        // names the code of the move it stops.
        [Fact]
        public void PtzVirtCamMoveAndStopSendTheSameCode()
        {
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(camera, PtzVirtCam));
                var ptz = ((CameraStreamProvider)cameraService).PtzController;
                Assert.IsType<DvrPtzController2>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                ptz.Stop();
            }
            finally
            {
                camera.Stop();
            }
            lock (webRequests)
            {
                Assert.Equal(2, webRequests.Count);
                Assert.StartsWith("GET /cgi-bin/ptz.cgi?action=start&channel=0&code=Right&arg1=8&arg2=0&arg3=0 ", webRequests[0]);
                Assert.StartsWith("GET /cgi-bin/ptz.cgi?action=stop&channel=0&code=Right&arg1=0&arg2=0&arg3=0 ", webRequests[1]);
            }
        }

        // VirtualCameraStream (a virtual camera's live stream, on 006's MjpegStream6): the port set for 9090 and a path
        // built from the format, the stream (the main one: /main) and the channel of a multi-channel
        // server; the JPEG pictures come through as frames.
        [Fact]
        public void VirtualCameraStreamAsksForFormatStreamAndChannel()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(jpeg, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "virtual-camera-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 3, Guid.Empty,
                    true, false, false, false, "admin", "admin", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 9090, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var driver = new VirtualCameraStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /mjpeg/main/channel3 ", requests[0]);
            }
            finally { camera.Stop(); }
        }
    }
}
