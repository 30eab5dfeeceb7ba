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
    // The Compro plug-in (006 MacroscopPlugin46) and Compro.cs's DVR plug-in loaded by the server's plug-in host, and
    // the Compro's drivers against stand-in cameras on 127.0.0.1: a Compro channel's H.264 main stream (H267 on
    // RtspFrameProvider) made through the registry as the server makes it, against DevicePluginChannelTests' RTSP
    // camera (its 554 mapped to the stand-in's port); its PTZ and relay outputs over CGI; its input stream
    // EventViewerStream (006 ProvTrassirEvents.cs) and motion stream EventImageStream, both on LegacyFrameProvider's
    // hooks, against a stand-in web camera.
    [Collection("LogFacade.LogManager")]
    public class ComproPluginTests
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

        // Compro.cs' RTSP stream (RtspPortProbeCameraA): the RTSP port read from the camera's network page, /medias1 asked
        // (its SDP giving the parameter sets) and the camera's H.264 key frame handed on, its NAL units split at the H.264
        // start codes.
        [Fact]
        public void RtspPortProbeStreamHandsOnTheCamerasH264KeyFrame()
        {
            var rtspRequests = new List<string>();
            var pageRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp.Replace("42001e", "42001e;sprop-parameter-sets=Z0IAHpWg,aM44gA=="), StapA, rtspRequests);
            var page = HttpCamera("RTSP\r\nPort: " + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", pageRequests);
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "compro-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var driver = new RtspPortProbeCameraA(Camera(page), new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (pageRequests) Assert.StartsWith("GET /cgi-bin/admin/html/network/index.cgi ", pageRequests[0]);
                lock (rtspRequests) Assert.Contains("/medias1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                rtsp.Stop();
                page.Stop();
            }
        }

        // PtzController9 (the Compro's PTZ): a continuous move right sends the camera's speed (50 of 100 as 5 of 10) and
        // direction, and again while the move lasts (the driver's PresetRequest loop); Stop ends it.
        [Fact]
        public void ComproPtzRepeatsTheMoveUntilStopped()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => "OK", requests);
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
            var camera = StandInCameras.HttpCamera(path => Page(Interlocked.Increment(ref reads) == 1 ? "Closed" : "Open"), requests);
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "compro-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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

        internal static ConnectionParameters Camera(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A camera's web server on loopback: records each request line and answers it with the given body, until stopped.
        internal static TcpListener HttpCamera(string body, List<string> requests)
        {
            return HttpCamera(index => body, requests);
        }

        // The same, answering the n-th request (from 0) with the body given for it.
        internal static TcpListener HttpCamera(Func<int, string> bodies, List<string> requests)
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

        // The relay controller of the Vivotek-type plug-in (MacroscopPlugin46's DigitalOutputController3): switching an
        // output asks /cgi-bin/admin/digitalio.cgi for that device; re-initialising the outputs switches device 0 off.
        [Fact]
        public void DigitalOutputController3SwitchesTheCamerasOutputAndResetsDeviceZero()
        {
            var requests = new List<string>();
            var camera = HttpCamera("OK", requests);
            try
            {
                var controller = new DigitalOutputController3(Camera(camera));
                controller.SetOutput(2, 1);
                controller.Reinitialization();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Matches(@"^GET /cgi-bin/admin/digitalio\.cgi\?device=2&Enable=1&rnd=\d{6} HTTP", requests[0]);
                    Assert.Matches(@"^GET /cgi-bin/admin/digitalio\.cgi\?device=0&Enable=0&rnd=\d{6} HTTP", requests[1]);
                }
                Assert.False(controller.GetCapabilities().ImpulseModeSupports);
            }
            finally
            {
                camera.Stop();
            }
        }

        // EventImageStream (on LegacyFrameProvider's hooks): polls the camera's event viewer page and reports motion
        // when the newest event image differs from the one seen at connect.
        [Fact]
        public void EventImageStreamReportsMotionWhenTheEventImageChanges()
        {
            var requests = new List<string>();
            var camera = CnbPluginTests.HttpCamera((path, n) => "<table>\r\n" + ImageCell + "\r\n<td class=\"content\">" + (n == 0 ? "ev0001.jpg" : "ev0002.jpg") + "</td>\r\n</table>\r\n", requests, false);
            EventImageStream driver = null;
            try
            {
                driver = new EventImageStream(CnbPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var motion = CnbPluginTests.AwaitEvent<MotionDetectedDeviceEvent>(driver, driver.StartSessionInternal);
                Assert.NotNull(motion);
                Assert.Single(motion.Rects);
                lock (requests) Assert.StartsWith("GET /cgi-bin/event/event_viewer.cgi?trigger=0 ", requests[0]);
            }
            finally
            {
                if (driver != null) LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        // A page without the image row (an empty event list) after the image seen at connect is no motion: the first
        // motion comes with the new image of the third read, not before it.
        [Fact]
        public void EventImageStreamReportsNoMotionForAPageWithoutTheEventImage()
        {
            var requests = new List<string>();
            var camera = CnbPluginTests.HttpCamera((path, n) => n == 1 ? "<table>\r\n</table>\r\n" :
                "<table>\r\n" + ImageCell + "\r\n<td class=\"content\">" + (n == 0 ? "ev0001.jpg" : "ev0002.jpg") + "</td>\r\n</table>\r\n", requests, false);
            EventImageStream driver = null;
            try
            {
                driver = new EventImageStream(CnbPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main));
                // The reads served when the motion came (a read that the client sends again counts twice).
                int served = 0;
                driver.EventReceived += (sender, args) => { if (args.Event is MotionDetectedDeviceEvent && served == 0) lock (requests) served = requests.Count; };
                Assert.NotNull(CnbPluginTests.AwaitEvent<MotionDetectedDeviceEvent>(driver, driver.StartSessionInternal));
                Assert.True(served >= 3, "motion after read " + served);
            }
            finally
            {
                if (driver != null) LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }
    }
}
