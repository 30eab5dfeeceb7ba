using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24x (session 19): the alarm/event streams whose EventStreamBase is 003's
    // HttpStreamProviderBase (the camera's multipart event stream opened with HttpStreamClient, cut by
    // HttpMultipartParser), against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24xTests
    {
        // The camera: a request line starting with `text` gets `page`; one starting with `stream` gets a multipart
        // stream of `parts` (each given with its content type), the last one repeated until the client hangs up.
        internal static TcpListener Camera(List<string> requests, string text, string page, string stream, params string[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var net = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = net.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    bool streaming = line.StartsWith("GET " + stream + " ");
                                    string answer = streaming ? "HTTP/1.1 200 OK\r\nContent-Type: multipart/mixed; boundary=boundary\r\n\r\n"
                                        : line.StartsWith("GET " + text + " ") ? "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page
                                        : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                                    var bytes = Encoding.ASCII.GetBytes(answer);
                                    net.Write(bytes, 0, bytes.Length);
                                    for (int i = 0; streaming; i = Math.Min(i + 1, parts.Length - 1))
                                    {
                                        bytes = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: " + parts[i][0] + "\r\nContent-Length: " + parts[i][1].Length + "\r\n\r\n" + parts[i][1] + "\r\n");
                                        net.Write(bytes, 0, bytes.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // As the camera server starts a channel's stream of `typeName`: the events it raises until `enough` says so.
        private static List<RawEvent> Run(string typeName, TcpListener camera, Func<List<RawEvent>, bool> enough, bool cameraMotion = false)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24x-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", cameraMotion, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return enough(events); }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            lock (events) return events.ToList();
        }

        // PanasonicIProDigitalInputProvider (the iPro cameras' input stream): the terminal count from get_capability, then
        // get_io's monitor stream; a terminal going Low is input on, back High off, each reported once on its change.
        [Fact]
        public void PanasonicInputProviderReportsTheTerminalChanges()
        {
            var requests = new List<string>();
            var camera = Camera(requests, "/cgi-bin/get_capability", "video_server.peripheral.io.number=2\r\n", "/cgi-bin/get_io?mode=monitor",
                new[] { "text/plain", "terminal1\tI\tHigh\r\nterminal2\tI\tLow\r\n" },
                new[] { "text/plain", "terminal1\tI\tHigh\r\nterminal2\tI\tHigh\r\n" });
            var levels = Run("PanasonicIProDigitalInputProvider", camera, e => e.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Count() >= 2)
                .OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Select(e => e.InputNumber + "=" + e.Level).ToArray();
            Assert.Equal(new[] { "2=1", "2=0" }, levels.Take(2).ToArray());
            lock (requests) Assert.Equal(new[] { "GET /cgi-bin/get_capability HTTP/1.1", "GET /cgi-bin/get_io?mode=monitor HTTP/1.1" }, requests.Take(2).ToArray());
        }

        // IsapiIntrusionSubstream (the ISAPI intrusion analyst): of the alert stream's parts only XML ones are read, and
        // only a field detection with its region (0..1000 grid) becomes the camera's intrusion event, in 0..1 units.
        [Fact]
        public void IsapiIntrusionSubstreamSendsTheFieldDetectionOfTheAlertStream()
        {
            var requests = new List<string>();
            const string region = "<DetectionRegionList><DetectionRegionEntry><regionID>1</regionID><RegionCoordinatesList>" +
                "<RegionCoordinates><positionX>250</positionX><positionY>500</positionY></RegionCoordinates>" +
                "<RegionCoordinates><positionX>750</positionX><positionY>1000</positionY></RegionCoordinates>" +
                "</RegionCoordinatesList></DetectionRegionEntry></DetectionRegionList>";
            var camera = Camera(requests, "-", "", "/ISAPI/Event/notification/alertStream",
                new[] { "text/plain", "<EventNotificationAlert><eventType>fielddetection</eventType>" + region + "</EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert version=\"2.0\" xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><eventType>videoloss</eventType></EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert version=\"2.0\" xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><eventType>fielddetection</eventType><eventState>active</eventState>" + region + "</EventNotificationAlert>" });
            var events = Run("IsapiIntrusionSubstream", camera, e => e.OfType<CameraBuiltInIntrusionDetectionEvent>().Count() >= 2)
                .Where(e => !(e is Gardalor.IpDevices.Events.IpDeviceEvent)).ToList(); // the channel's connection events aside
            Assert.All(events, e => Assert.IsType<CameraBuiltInIntrusionDetectionEvent>(e));
            var points = ((CameraBuiltInIntrusionDetectionEvent)events[0]).GetNormalizedCoordinates();
            Assert.Equal(new[] { "0.25 0.5", "0.75 1" }, points.Select(p => p.X + " " + p.Y).ToArray());
            lock (requests) Assert.Equal("GET /ISAPI/Event/notification/alertStream HTTP/1.1", requests[0]);
        }
        // AlertStreamFrameProvider (the PSIA cameras' motion stream, registered by PsiaCameraPlugin and 8 other plug-ins),
        // with the camera's motion detection on: the channel's motion detector id from PsiaChannelProvider, then the alert
        // stream, whose VMD alert is motion over the frame and the next other alert its end.
        [Fact]
        public void AlertStreamFrameProviderReportsTheCameraMotionOfTheAlertStream()
        {
            var requests = new List<string>();
            var camera = Camera(requests, "/PSIA/Custom/MotionDetection/1", "<MotionDetection xmlns=\"urn:psialliance-org\"><id>1</id></MotionDetection>",
                "/PSIA/Custom/Event/notification/alertStream",
                new[] { "application/xml", "<EventNotificationAlert xmlns=\"urn:psialliance-org\"><eventType>VMD</eventType><eventState>active</eventState></EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert xmlns=\"urn:psialliance-org\"><eventType>videoloss</eventType><eventState>inactive</eventState></EventNotificationAlert>" });
            var motion = Run("AlertStreamFrameProvider", camera, e => e.OfType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>().Any(), true)
                .Where(e => e is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent).ToList();
            Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(motion[1]);
            Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), ((Gardalor.IpDevices.Events.MotionDetectedDeviceEvent)motion[0]).Rects.Single());
            lock (requests) Assert.Equal(new[] { "GET /PSIA/Custom/MotionDetection/1 HTTP/1.1", "GET /PSIA/Custom/Event/notification/alertStream HTTP/1.1" }, requests.Take(2).ToArray());
        }
    }
}
