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
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The CNB plug-in (006 MacroscopPlugin42.cs) loaded by the server's plug-in host, and its stream providers on 003's
    // stream bases, against stand-in cameras on 127.0.0.1: an A-Model channel's H.264 main stream played through
    // RtspCameraProvider, which asks the camera's RTSP port on its Param.cgi (a stand-in web camera) and plays the
    // stand-in RTSP camera there; the G-Model's detection stream and the metadata stream's inputs, read from event.cgi.
    [Collection("LogFacade.LogManager")]
    public class CnbPluginTests
    {
        private static readonly Guid AModel = new Guid(MacroscopPlugin42.AModelGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheCnbTypesAndAnAModelChannelPlaysTheAskedRtspPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("CNB A-Model", registry.DevTypes[AModel].DevTypeBrandName + " " + registry.DevTypes[AModel].DevTypeModelName);
            Assert.Equal("G-Model-NVS", registry.DevTypes[new Guid(MacroscopPlugin42.GModelNvsGuid)].DevTypeModelName);
            Assert.Equal("LDC3050", registry.DevTypes[new Guid(MacroscopPlugin42.Ldc3050Guid)].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.Mpeg4, VideoStreamFormats.Mjpeg }.OrderBy(f => f),
                registry.RtfrReferences[new Guid(MacroscopPlugin42.GModelGuid)].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport", "rtp.rtspport=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" }
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cnb", DevTypeId = AModel, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspCameraProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests)
                    Assert.Equal("GET /cgi-bin/Param.cgi?action=list&group=rtp.rtspport", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port, rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // MotionDetectionSubStream (the G-Model's detection stream, on 003's LegacyHttpCameraStream): the zones are read
        // from Param.cgi (later reads answer no zones and leave them), a zone's first "on" on event.cgi reports motion,
        // the next one the zone's area (camera units 12000x9000 scaled to 0..1), its "off" after that the end of motion.
        [Fact]
        public void GModelDetectionStreamReportsTheZoneOfTheEventCgi()
        {
            var requests = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = camera.AcceptTcpClient();
                        var stream = client.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        string path = head.ToString().Split(' ')[1];
                        int n;
                        lock (requests) { requests.Add(path); n = requests.Count(r => r == path); }
                        string body = path != "/cnb-cgi/event.cgi"
                            ? "motion.count=" + (n == 1 ? "1\r\nmotion.tx_0=0\r\nmotion.bx_0=6000\r\nmotion.ty_0=0\r\nmotion.by_0=4500\r\n" : "0\r\n")
                            : "--myboundary\r\nmotion&area=0&on=1\r\n--myboundary\r\nmotion&area=0&on=1\r\n--myboundary\r\nmotion&area=0&on=0\r\n--myboundary\r\n";
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" + (path == "/cnb-cgi/event.cgi" ? "" : body));
                        stream.Write(bytes, 0, bytes.Length);
                        if (path != "/cnb-cgi/event.cgi")
                        {
                            client.Close();
                            continue;
                        }
                        lock (open) open.Add(client);
                        // The events are sent once the keep-alive thread has read the zones again (the second read).
                        new Thread(() =>
                        {
                            SpinWait.SpinUntil(() => { lock (requests) return requests.Count(r => r.Contains("group=motion")) == 2; }, 10000);
                            var events = Encoding.ASCII.GetBytes(body);
                            try { stream.Write(events, 0, events.Length); } catch (Exception) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "cnb-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new MotionDetectionSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.OfType<NoMotionDetectedDeviceEvent>().Any(); }, 15000), string.Join("|", requests.ToArray()));
                lock (events)
                {
                    var motion = events.Where(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent).ToList();
                    Assert.Equal(3, motion.Count);
                    Assert.Empty(((MotionDetectedDeviceEvent)motion[0]).Rects);
                    Assert.Equal(new System.Windows.Rect(0, 0, 0.5, 0.5), ((MotionDetectedDeviceEvent)motion[1]).Rects.Single());
                    Assert.IsType<NoMotionDetectedDeviceEvent>(motion[2]);
                }
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        // MotionDetectionSubStream on a camera whose Param.cgi gives no zones: the whole-frame fallback area stands in,
        // a zone's first "on" reports motion, the next one the whole frame, its "off" the end of motion.
        [Fact]
        public void GModelDetectionStreamReportsTheWholeFrameWhenTheCameraHasNoZones()
        {
            var requests = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = camera.AcceptTcpClient();
                        var stream = client.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        string path = head.ToString().Split(' ')[1];
                        lock (requests) requests.Add(path);
                        string body = path != "/cnb-cgi/event.cgi" ? "motion.count=0\r\n"
                            : "--myboundary\r\nmotion&area=0&on=1\r\n--myboundary\r\nmotion&area=0&on=1\r\n--myboundary\r\nmotion&area=0&on=0\r\n--myboundary\r\n";
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" + body);
                        stream.Write(bytes, 0, bytes.Length);
                        if (path != "/cnb-cgi/event.cgi")
                            client.Close();
                        else
                            lock (open) open.Add(client);
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            var driver = new MotionDetectionSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.OfType<NoMotionDetectedDeviceEvent>().Any(); }, 15000), string.Join("|", requests.ToArray()));
                lock (events)
                {
                    var motion = events.Where(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent).ToList();
                    Assert.Equal(3, motion.Count);
                    Assert.Empty(((MotionDetectedDeviceEvent)motion[0]).Rects);
                    Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), ((MotionDetectedDeviceEvent)motion[1]).Rects.Single());
                    Assert.IsType<NoMotionDetectedDeviceEvent>(motion[2]);
                }
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        internal static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "cnb-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: for each connection reads the request head, writes the reply for its path (the n-th
        // request counted from 0) and, if hold is set, keeps the connection open until the listener stops.
        internal static TcpListener HttpCamera(Func<string, int, string> answer, List<string> requests, bool hold)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        stream.ReadTimeout = 5000;
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        int n;
                        lock (requests) { requests.Add(head.ToString()); n = requests.Count - 1; }
                        string body = answer(head.ToString().Split(' ')[1], n);
                        var bytes = Encoding.ASCII.GetBytes(hold
                            ? "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" + body
                            : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(bytes, 0, bytes.Length);
                        if (hold) open.Add(client); else client.Close();
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static T AwaitEvent<T>(CameraStreamBase driver, Action start) where T : class
        {
            T found = null;
            var seen = new ManualResetEventSlim();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as T;
                if (ev != null && found == null) { found = ev; seen.Set(); }
            };
            start();
            seen.Wait(15000);
            return found;
        }

        // EventSubStream (CNB's metadata stream, on 003's LegacyHttpCameraStream): reads the held-open event.cgi reply
        // line by line and reports a sensor that goes on as an input event (the base counts inputs from 1).
        [Fact]
        public void EventSubStreamReportsTheSensorOfTheEventCgiAsAnInput()
        {
            var requests = new List<string>();
            var camera = HttpCamera((path, n) => "\r\nheartbeat\r\nsensor=1&on=1\r\nheartbeat\r\nheartbeat\r\n", requests, true);
            EventSubStream driver = null;
            try
            {
                driver = new EventSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var input = AwaitEvent<InputSignalLevelChangedDeviceEvent>(driver, driver.StartSessionInternal);
                Assert.NotNull(input);
                Assert.Equal(2, input.InputNumber);
                Assert.Equal(1, input.Level);
                lock (requests) Assert.StartsWith("GET /cnb-cgi/event.cgi ", requests[0]);
            }
            finally
            {
                if (driver != null) LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }
    }
}
